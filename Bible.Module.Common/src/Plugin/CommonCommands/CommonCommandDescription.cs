/*
 * Carries common document commands between add-ins and their host. An add-in offers a Collection
 * of SupportedCommand entries, each pairing a CommandType with an enable query and an execute
 * delegate. Running the execute delegate yields an ExecuteCommandResponse, whose Content and
 * ContentType matter only when UseCommonHandler is set.
 */
using System;
using System.Collections.ObjectModel;

namespace Bible.Module.Common.Plugin.CommonCommands
{
    public enum ContentType { None, RtfControl, Rtf }

    /// <summary>
    /// Result of a common command. With UseCommonHandler the host handles Content by its
    /// ContentType.
    /// </summary>
    public class ExecuteCommandResponse
    {
        public ExecuteCommandResponse()
        {
            // The default response opts out of common handling, so its null Content and
            // ContentType.None stay valid.
            UseCommonHandler = false;
        }

        public ExecuteCommandResponse(bool useCommonHandler, object content, ContentType objectContentType, string name)
        {
            // The check applies only when common handling is requested, so (false, null, None,
            // name) is accepted.
            if(useCommonHandler && (content == null || objectContentType == ContentType.None))
            {
                throw new ArgumentException("If the content should be handled by common routines neither content should be null nor content type set to ContentType.None");
            }

            UseCommonHandler = useCommonHandler;
            Content = content;
            ObjectContentType = objectContentType;
            Name = name;
        }

        public string Name { get; set; }

        public bool UseCommonHandler { get; set; }

        public object Content { get; set; }

        public ContentType ObjectContentType { get; set; }
    }

    /// <summary>
    /// An add-in's handler for one common document command, with a query that decides whether the
    /// command is enabled.
    /// </summary>
    public class SupportedCommand
    {
        public CommandType SupportedCommandType { get; set; }
        
        /// <summary>
        /// The query gets the CommandType, so one method can serve several entries.
        /// </summary>
        public delegate bool EnableCommandDelegate(CommandType type);
    
        public EnableCommandDelegate QueryEnableCommmand { get; set; }

        public delegate ExecuteCommandResponse ExecuteCommandDelegate();

        public ExecuteCommandDelegate ExecuteCommand { get; set; }

    }

    public enum CommandType
    {
        NewDocument, Save, SaveAs, Print, PrintPreview
    }
    
    public interface ISupportedCommonCommands
    {
        Collection<SupportedCommand> CommonCommands { get; }
    }
}

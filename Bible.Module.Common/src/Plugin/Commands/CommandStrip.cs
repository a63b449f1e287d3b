/*
 * Describes one strip of tool groups for the command bar, with placement hints and optional local
 * configuration. The constructor sets row 0, sequence 1, automatic width (NaN), sizing allowed and
 * group type NotDefined.
 */
using Bible.Module.Common.Plugin.Configuration;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Bible.Module.Common.Plugin.Commands
{
    public class CommandStrip : ILocalConfiguration
    {
        private string _strName;

        public bool AllowSizing { get; set; } 

        public string Header { get; set; }

        /// <summary>
        /// Without an explicit name, the header with its spaces removed serves as the name, so
        /// "Bible Tools" gives "BibleTools"; with neither set, reading Name throws
        /// ArgumentException.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_strName))
                {
                    if (!string.IsNullOrEmpty(Header))
                    {
                        return Header.Replace(" ", "");
                    }
                    throw new ArgumentException("Please provide command group name.");
                }
                return _strName;
            }
            set
            {
                _strName = value;
            }
        }

        public Image Image32 { get; set; }

        public int LocationDesiredRow { get; set; }

        public int LocationDesiredSequence { get; set; }

        public Collection<ToolGroup> ToolGroups { get; set; }

        public double Width { get; set; }
        
        public ToolGroupType ToolGroupType { get; set; }

        public LocalConfigurationDefinition LocalConfiguration { get; set; }


        public CommandStrip()
        {
            ToolGroupType = ToolGroupType.NotDefined;
            this.LocationDesiredSequence = 1;
            this.LocationDesiredRow = 0;
            Width = double.NaN; 
            AllowSizing = true;
        }
    }
}

namespace Source.BookData
{
    /// <summary>
    /// Specifies that an object can be uniquely identified in a book source.
    /// </summary>
    /// <remarks>Implement this only to objects can be uniquely identified in
    /// a single book source. This must not used to uniquely identify objects 
    /// that can exist in more than one book source.</remarks>
    public interface IBookLocalizable
    {
        /// <summary>
        /// Gets an object's (such as a paragraph) unique sequence number.
        /// </summary>
        /// <remarks>This is usually in a strict sequence. For example in a book source, 
        /// the paragraphs will be numbered from 1 to 
        /// some <see cref="int"/> and this number must unique for all the paragraphs.</remarks>
        int SequenceNo { get; }

        /// <summary>
        /// Gets the parent location that will be required for retrieving this object.
        /// </summary>
        BookLocation ResourceLocation { get; }
    }
}

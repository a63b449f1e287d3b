/*
 * Defines a comment record and its numeric type code. UserComment's static methods pass reads and
 * saves straight to UserCommentsManager, which deletes every row at the comment's location and
 * inserts a new one only when Text is non-empty.
 */
namespace Component.UserComments.Data
{
    public class CommentType
    {
        /// <summary>
        /// Each get builds a new instance, so compare TypeValue, not references.
        /// </summary>
        public static CommentType BibleComment { get { return new CommentType(1);} }

        public static CommentType BookComment { get { return new CommentType(2); } }

        public static CommentType ImageComment { get { return new CommentType(3); } }

        public int TypeValue { get; private set; }

        public CommentType(int typeValue)
        {
            TypeValue = typeValue;
        }

    }

    public class UserComment
    {
        public string Location { get; set; }
        public string FormattedText { get; set; }
        public string Text { get; set; }
        public CommentType Type { get; set; }

        internal static UserComment GetCommentFor(string commentLocation)
        {
            return UserCommentsManager.GetCommentFor(commentLocation);
        }

        internal static void SaveUserComment(UserComment comment)
        {
            UserCommentsManager.SaveUserComment(comment);
        }


    }

}

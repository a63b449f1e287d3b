/*
 * Holds serializable view settings: a display configuration that the constructor creates up front,
 * so a fresh instance already has one, and the name of a default view type.
 */
using System;

namespace Component.BookView.Configuration
{
    [Serializable]
    public class ViewConfiguration
    {
        public DisplayConfiguration BookViewDefenition { get; set; }
        public string DefaultViewType { get; set; }

        public ViewConfiguration()
	    {
            this.BookViewDefenition=new DisplayConfiguration();
        }
    }

}

using System;

namespace Component.BibleView.Configuration
{
    /// <summary>
    /// Persisted settings holding the display configuration, the default view type name and the
    /// line-wrap state.
    /// </summary>
    [Serializable]
    public class ViewConfiguration
    {
        public DisplayConfiguration BibleViewDefenition { get; set; }
        public string DefaultViewType { get; set; }
        public bool LineWrap { get; set; }

        public ViewConfiguration()
        {
            this.BibleViewDefenition = new DisplayConfiguration();
        }
    }
}

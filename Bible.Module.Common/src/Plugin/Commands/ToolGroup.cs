/*
 * A named set of tool items laid out in one orientation; the constructor sets automatic width
 * (NaN) and horizontal layout, and leaves ToolItems null.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Bible.Module.Common.Plugin.Commands
{
    public class ToolGroup
    {
        public string Name { get; set; }

        public Orientation ToolsOrientation { get; set; }

        public double Width { get; set; }

        public Collection<CommandToolItem> ToolItems { get; set; }

        public ToolGroup()
        {
            this.Width = double.NaN;
            this.ToolsOrientation = Orientation.Horizontal;
        }
    }
}

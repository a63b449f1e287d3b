/*
 * Enums and a settings class that describe a tool button to be built. The settings cover image
 * placement, whether the image, the text or both show, the width, the name and the click handler.
 * Instead of these, the class can carry a control that is already built.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bible.Module.Common.Plugin.Commands
{
    public enum ButtonImagePosition
    { 
        Left = 0,
        Top = 1,
        Right = 2, 
        Bottom = 3
    }

    public enum ButtonPartVisibility
    {
        ImageOnly =0,
        TextOnly =1,
        ImageAndText=2
    }
    
    public class ToolButtonDefinition
    {
        public double Width { get; set; }

        public ButtonPartVisibility PartVisibility { get; set; }

        public ButtonImagePosition ImagePosition { get; set; }

        public Image Image { get; set; }

        public Image LargeImage { get; set; }

        public string Header { get; set; }

        public string UniqueName { get; set; }

        public bool IsToggleable { get; set; }

        public FrameworkElement ReadyCreatedControl { get; private set; }

        public RoutedEventHandler Click { get; set; }

        /// <summary>
        /// NaN is WPF's automatic width, so the button sizes to its content.
        /// </summary>
        public ToolButtonDefinition()
        {
            this.Width = double.NaN;
        }
        /// <summary>
        /// This constructor leaves Width at 0 rather than NaN; it is the only way to set
        /// ReadyCreatedControl.
        /// </summary>
        public ToolButtonDefinition(FrameworkElement readyDefinedControl)
        {
            this.ReadyCreatedControl = readyDefinedControl;
        }

    }
}

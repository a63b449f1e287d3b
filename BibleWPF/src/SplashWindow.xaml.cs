using System.Windows;
using System.Windows.Controls;
using Bible.Common;

namespace BibleWPF
{
	/// <summary>
	/// Shown while the plug-ins load: one line per message, closed when loading is done.
	/// </summary>
	public partial class SplashWindow : Window, ISplashScreen
	{
		public SplashWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The plug-ins load on this thread, so the window is let repaint after each line.
		/// </summary>
		public void AddMessage(string message)
		{
			_messages.Children.Add(new TextBlock { Text = message });
			CommonFunctions.DoEvents();
		}

		public void LoadComplete()
		{
			Close();
		}
	}
}

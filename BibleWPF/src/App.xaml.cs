using System.Windows;

namespace BibleWPF
{
	/// <summary>
	/// Starts the program: a splash while the plug-ins load, then the main window.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			SplashWindow splash = new SplashWindow();
			splash.Show();

			BibleWPF.MainWindow window = new BibleWPF.MainWindow();
			// The first window made, the splash, would be the main window, and closing it would
			// end the program.
			MainWindow = window;
			window.LoadPlugins(splash);
			window.Show();
		}
	}
}

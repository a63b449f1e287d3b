/*
 * Splash screen contract: takes progress messages and a load-complete signal.
 */
namespace BibleWPF
{
	public interface ISplashScreen
	{
		void AddMessage(string message);
		void LoadComplete();
	}
}

/*
 * Carries the newly committed display configuration to handlers of the settings page's change
 * event.
 */
namespace Component.BookView.Configuration
{
    internal class DisplayConfigurationChangedEventArgs
    {
        public DisplayConfiguration Configuraiton { get; private set; }

        public DisplayConfigurationChangedEventArgs(DisplayConfiguration configuraiton)
        {
            Configuraiton = configuraiton;
        }
    }
}

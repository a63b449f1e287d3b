using Bible.Module.Common.Plugin.Configuration;

namespace Bible.Module.Common.Plugin
{
    /// <summary>
    /// Very similar to the external configuration but less posibilities are available.
    /// This configuration can only specifiy on which user area it takes action 
    /// </summary>
    public interface ILocalConfiguration
    {
        /// <summary>
        /// Defines if local configuration is present
        ///  if not null the user of the controls may present a configuration dialog to the user
        ///  that will be provided by the componetn. 
        /// </summary>
        LocalConfigurationDefinition LocalConfiguration { get; set; }
    }
}

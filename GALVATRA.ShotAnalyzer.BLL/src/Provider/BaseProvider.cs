/*
 * Holds a logger provider and a configuration provider passed to the constructor and exposes both
 * as public settable properties; the arguments are stored exactly as given, null included.
 */
#region Namespaces


#endregion

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class BaseProvider
    {
        #region Constructors

        public BaseProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
        {
            this.LoggerProvider = loggerProvider;
            this.ConfigurationProvider = configurationProvider;
        }

        #endregion

        #region Properties

        public LoggerProvider LoggerProvider { get; set; }

        public ConfigurationProvider ConfigurationProvider { get; set; }

        #endregion
    }
}

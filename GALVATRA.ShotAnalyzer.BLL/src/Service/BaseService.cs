/*
 * Keeps the logger and configuration providers given to the constructor in public, settable
 * properties that derived classes and callers can reach.
 */
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL.Service
{
    public class BaseService
    {
        public BaseService(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
        {
            LoggerProvider = loggerProvider;
            ConfigurationProvider = configurationProvider;
        }

        public LoggerProvider LoggerProvider { get; set; }
        public ConfigurationProvider ConfigurationProvider { get; set; }
    }
}

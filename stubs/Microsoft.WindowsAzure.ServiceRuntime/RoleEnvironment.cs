// Stand-in for the Azure service runtime (Microsoft.WindowsAzure.ServiceRuntime), which is not to be
// had outside a running Azure role. It reads the role's settings from the service configuration
// (.cscfg) file named by the environment variable ROLE_SERVICE_CONFIGURATION.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public static class RoleEnvironment
    {
        public const string ConfigurationVariable = "ROLE_SERVICE_CONFIGURATION";

        private static string ConfigurationFile
        {
            get { return Environment.GetEnvironmentVariable(ConfigurationVariable); }
        }

        public static bool IsAvailable
        {
            get { return !string.IsNullOrEmpty(ConfigurationFile) && File.Exists(ConfigurationFile); }
        }

        public static string GetConfigurationSettingValue(string configurationSettingName)
        {
            if (!IsAvailable)
                throw new InvalidOperationException("The role environment is not available.");
            XElement setting = XDocument.Load(ConfigurationFile).Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "Setting" && (string)e.Attribute("name") == configurationSettingName);
            if (setting == null)
                throw new InvalidOperationException("Unknown role configuration setting \"" + configurationSettingName + "\".");
            return (string)setting.Attribute("value");
        }
    }
}

/*
 * Exposes the static Azure RoleEnvironment through the IRoleEnvironment interface by forwarding
 * both members to it unchanged.
 */
using Microsoft.WindowsAzure.ServiceRuntime;

namespace BRARETIA.MapDotNetServer.Core.Services.AzureRoleEnvironment
{
    public class AzureRoleEnvironment : IRoleEnvironment
    {
        public bool IsAvailable
        {
            get
            {
                return RoleEnvironment.IsAvailable;
            }
        }

        /// <summary>
        /// Passes the setting name straight through, with no default or fallback added here.
        /// </summary>
        public string GetConfigurationSettingValue(string name)
        {
            return RoleEnvironment.GetConfigurationSettingValue(name);
        }
    }
}

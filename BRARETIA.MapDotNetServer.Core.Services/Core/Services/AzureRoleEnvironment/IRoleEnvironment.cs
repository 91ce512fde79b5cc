namespace BRARETIA.MapDotNetServer.Core.Services.AzureRoleEnvironment
{
    /// <summary>
    /// The role environment a service reads its configuration settings from.
    /// </summary>
    public interface IRoleEnvironment
    {
        bool IsAvailable { get; }

        string GetConfigurationSettingValue(string name);
    }
}

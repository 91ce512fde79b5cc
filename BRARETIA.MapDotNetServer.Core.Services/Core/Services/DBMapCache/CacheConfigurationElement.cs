using System.Configuration;

namespace BRARETIA.MapDotNetServer.Core.Services.DBMapCache
{
    /// <summary>
    /// One addCache element of a CacheConfigurationSection. Empty settings fall back to the
    /// section's defaults; the name is the collection key.
    /// </summary>
    public class CacheConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = false)]
        public string Type
        {
            get { return (string)base["type"]; }
            set { base["type"] = value; }
        }

        [ConfigurationProperty("connectionString", IsRequired = false)]
        public string ConnectionString
        {
            get { return (string)base["connectionString"]; }
            set { base["connectionString"] = value; }
        }

        [ConfigurationProperty("table", IsRequired = false)]
        public string Table
        {
            get { return (string)base["table"]; }
            set { base["table"] = value; }
        }
    }
}

/*
 * Tests DatabaseMapCache against a PostgreSQL database on localhost, and AzureRoleEnvironment over
 * the stub RoleEnvironment. Section builds a configuration whose default cache uses the mapcache
 * table, then adds any named caches. Request builds a MapRequest for one map id. Request keys
 * carry a new Guid, so rows kept from earlier runs in the same database can't match.
 */
using System;
using System.IO;
using BRARETIA.MapDotNetServer.Common.Maps;
using BRARETIA.MapDotNetServer.Core.Services.AzureRoleEnvironment;
using BRARETIA.MapDotNetServer.Core.Services.DBMapCache;
using Microsoft.WindowsAzure.ServiceRuntime;
using Xunit;

namespace BRARETIA.Tests
{
    public class MapCacheTests
    {
        private const string Connection = "Host=localhost;Database=mapcache;Username=mapcache;Password=mapcache";

        private static CacheConfigurationSection Section(string defaultType, params CacheConfigurationElement[] caches)
        {
            CacheConfigurationSection section = new CacheConfigurationSection
            {
                DefaultType = defaultType,
                DefaultConnectionString = Connection,
                DefaultTable = "mapcache"
            };
            foreach (CacheConfigurationElement cce in caches)
                section.Caches.Add(cce);
            return section;
        }

        private static MapRequest Request(string mapId)
        {
            return new MapRequest { Map = new Map { ID = mapId } };
        }

        [Fact]
        public void SetConfigBuildsDefaultAndNamedCachesWithFallbacks()
        {
            DatabaseMapCache cache = new DatabaseMapCache();
            // SetConfig is expected to succeed even though no_such_table doesn't exist, so the
            // tables are only reached on a read or write.
            Assert.True(cache.SetConfig(Section("PostgreSQL",
                new CacheConfigurationElement { Name = "tiles", Table = "mapcache_tiles" },
                new CacheConfigurationElement { Name = "missing", Table = "no_such_table" })));

            string request = "m1-" + Guid.NewGuid();
            cache.WriteToCache(request, Request("m1"), "tile response", "tiles");
            Assert.Equal("tile response", cache.ReadFromCache(request, "tiles"));
            // The default cache reads the mapcache table, where this key was never written.
            Assert.Null(cache.ReadFromCache(request, null));

            // A failed read or write throws, and the next call through a good cache still works.
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache(request, "missing"));
            Assert.Throws<ApplicationException>(() => cache.WriteToCache(request, Request("m1"), "x", "missing"));
            Assert.Equal("tile response", cache.ReadFromCache(request, "tiles"));
        }

        [Fact]
        public void SetConfigRejectsNullAndBadTypeNames()
        {
            DatabaseMapCache cache = new DatabaseMapCache();
            Assert.True(cache.SetConfig(Section("PostgreSQL")));
            // A null section is rejected, and the read after it throws, so the earlier good
            // configuration is not kept.
            Assert.False(cache.SetConfig(null));
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache("r", null));
            Assert.False(cache.SetConfig(Section("Oracle")));
            // Type names are matched case-sensitively, so postgresql in lower case is rejected.
            Assert.False(cache.SetConfig(Section("PostgreSQL", new CacheConfigurationElement { Name = "bad", Type = "postgresql" })));
        }

        [Fact]
        public void WriteThenReadUpsertsByRequest()
        {
            DatabaseMapCache cache = new DatabaseMapCache();
            Assert.True(cache.SetConfig(Section("PostgreSQL")));
            string request = "<MapRequest id='" + Guid.NewGuid() + "'/>";
            cache.WriteToCache(request, Request("map1"), "first", null);
            // The second write to the same key replaces the first, leaving one value to read.
            cache.WriteToCache(request, Request("map1"), "second", null);
            Assert.Equal("second", cache.ReadFromCache(request, null));
            // A trailing space makes a different key, so keys are compared exactly.
            Assert.Null(cache.ReadFromCache(request + " ", null));
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache(request, "unknown"));
        }

        [Fact]
        public void RoleSettingIsReadOnlyWhenTheRoleIsAvailable()
        {
            IRoleEnvironment role = new AzureRoleEnvironment();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<ServiceConfiguration><Role name='R'><ConfigurationSettings>" +
                "<Setting name='MapCacheName' value='tiles'/></ConfigurationSettings></Role></ServiceConfiguration>");
            try
            {
                // The variable is process-wide. The finally block clears it and deletes the file
                // even when an assert fails.
                Environment.SetEnvironmentVariable(RoleEnvironment.ConfigurationVariable, file);
                Assert.True(role.IsAvailable);
                // The stub finds the Setting by its name attribute anywhere in the file, matching
                // elements on their local name.
                Assert.Equal("tiles", role.GetConfigurationSettingValue("MapCacheName"));
                Environment.SetEnvironmentVariable(RoleEnvironment.ConfigurationVariable, null);
                Assert.False(role.IsAvailable);
            }
            finally
            {
                Environment.SetEnvironmentVariable(RoleEnvironment.ConfigurationVariable, null);
                File.Delete(file);
            }
        }
    }
}

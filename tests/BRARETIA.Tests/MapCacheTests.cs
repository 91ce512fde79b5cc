using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BRARETIA.MapDotNetServer.Common;
using BRARETIA.MapDotNetServer.Common.Maps;
using BRARETIA.MapDotNetServer.Core.Services.AzureRoleEnvironment;
using BRARETIA.MapDotNetServer.Core.Services.DBMapCache;
using Microsoft.WindowsAzure.ServiceRuntime;
using Npgsql;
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
        public void M1_SetConfigBuildsDefaultAndNamedCachesWithFallbacks()
        {
            DatabaseMapCache cache = new DatabaseMapCache();
            Assert.True(cache.SetConfig(Section("PostgreSQL",
                new CacheConfigurationElement { Name = "tiles", Table = "mapcache_tiles" },
                new CacheConfigurationElement { Name = "missing", Table = "no_such_table" })));

            string request = "m1-" + Guid.NewGuid();
            cache.WriteToCache(request, Request("m1"), "tile response", "tiles");
            Assert.Equal("tile response", cache.ReadFromCache(request, "tiles"));
            Assert.Null(cache.ReadFromCache(request, null));

            // A failed read or write throws, and the next call through a good cache still works.
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache(request, "missing"));
            Assert.Throws<ApplicationException>(() => cache.WriteToCache(request, Request("m1"), "x", "missing"));
            Assert.Equal("tile response", cache.ReadFromCache(request, "tiles"));
        }

        [Fact]
        public void M1_SetConfigRejectsNullAndBadTypeNames()
        {
            DatabaseMapCache cache = new DatabaseMapCache();
            Assert.True(cache.SetConfig(Section("PostgreSQL")));
            Assert.False(cache.SetConfig(null));
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache("r", null));
            Assert.False(cache.SetConfig(Section("Oracle")));
            Assert.False(cache.SetConfig(Section("PostgreSQL", new CacheConfigurationElement { Name = "bad", Type = "postgresql" })));
            // A bad named cache leaves no part of the configuration in use.
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache("r", null));
        }

        [Fact]
        public async Task M2_WriteThenReadUpsertsByRequest()
        {
            DatabaseMapCache cache = new DatabaseMapCache();
            Assert.True(cache.SetConfig(Section("PostgreSQL")));
            string request = "<MapRequest id='" + Guid.NewGuid() + "'/>";
            cache.WriteToCache(request, Request("map1"), "first", null);
            cache.WriteToCache(request, Request("map1"), "second", null);
            Assert.Equal("second", cache.ReadFromCache(request, null));
            Assert.Null(cache.ReadFromCache(request + " ", null));
            Assert.Throws<ApplicationException>(() => cache.ReadFromCache(request, "unknown"));

            // A writer of a new request that another writer is inserting at the same time replaces its row.
            string shared = request + "-shared";
            using (NpgsqlConnection other = new NpgsqlConnection(Connection))
            {
                other.Open();
                using (NpgsqlTransaction transaction = other.BeginTransaction())
                {
                    NpgsqlCommand insert = new NpgsqlCommand("INSERT INTO mapcache (cachekey, mapid, item, writetime) VALUES (@key, 'map1', 'other', localtimestamp)", other, transaction);
                    insert.Parameters.AddWithValue("key", MDNSerializer.GetStringHashKey(shared));
                    insert.ExecuteNonQuery();
                    Task write = Task.Run(() => cache.WriteToCache(shared, Request("map1"), "mine", null));
                    Thread.Sleep(500);
                    transaction.Commit();
                    await write;
                }
            }
            Assert.Equal("mine", cache.ReadFromCache(shared, null));

            // A write over a dropped connection fails as a cache error; the next write opens a new one.
            using (NpgsqlConnection other = new NpgsqlConnection(Connection))
            {
                other.Open();
                new NpgsqlCommand("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE usename = 'mapcache' AND pid <> pg_backend_pid()", other).ExecuteNonQuery();
            }
            NpgsqlConnection.ClearAllPools();
            Assert.Throws<ApplicationException>(() => cache.WriteToCache(request, Request("map1"), "third", null));
            cache.WriteToCache(request, Request("map1"), "third", null);
            Assert.Equal("third", cache.ReadFromCache(request, null));
        }

        [Fact]
        public void M3_RoleSettingIsReadOnlyWhenTheRoleIsAvailable()
        {
            IRoleEnvironment role = new AzureRoleEnvironment();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<ServiceConfiguration><Role name='R'><ConfigurationSettings>" +
                "<Setting name='MapCacheName' value='tiles'/></ConfigurationSettings></Role></ServiceConfiguration>");
            try
            {
                Environment.SetEnvironmentVariable(RoleEnvironment.ConfigurationVariable, file);
                Assert.True(role.IsAvailable);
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

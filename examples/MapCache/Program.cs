/*
 * A command-line driver for DatabaseMapCache: it configures the cache from the mapCache section of
 * the application configuration, then either writes a response under a request or reads one back.
 * The role environment's MapCacheName setting is only printed and is not passed to the cache. The
 * exit code is 0 on success, 1 when the configuration is rejected or an ApplicationException
 * escapes Run, and 2 for unrecognised arguments.
 */
using System;
using System.Configuration;
using BRARETIA.MapDotNetServer.Common.Maps;
using BRARETIA.MapDotNetServer.Core.Services.AzureRoleEnvironment;
using BRARETIA.MapDotNetServer.Core.Services.DBMapCache;

namespace MapCache
{
    /// <summary>
    /// Writes a map response to the database map cache or reads one back:
    ///   MapCache write MAPID REQUEST RESPONSE [CACHE]
    ///   MapCache read REQUEST [CACHE]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            IRoleEnvironment role = new AzureRoleEnvironment();
            if (role.IsAvailable)
                Console.WriteLine("Role setting MapCacheName: " + role.GetConfigurationSettingValue("MapCacheName"));

            DatabaseMapCache cache = new DatabaseMapCache();
            // A false result from SetConfig ends the run with code 1 before any cache access.
            if (!cache.SetConfig(ConfigurationManager.GetSection("mapCache")))
            {
                Console.Error.WriteLine("The mapCache configuration section is missing or invalid.");
                return 1;
            }

            try
            {
                return Run(cache, args);
            }
            catch (ApplicationException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static int Run(DatabaseMapCache cache, string[] args)
        {
            // "write" needs at least MAPID, REQUEST and RESPONSE after the verb, and "read" needs
            // at least REQUEST; any other shape falls through to the usage message.
            if (args.Length >= 4 && args[0] == "write")
            {
                MapRequest request = new MapRequest { Map = new Map { ID = args[1] } };
                // The optional last argument names the cache; null is passed when it is absent.
                cache.WriteToCache(args[2], request, args[3], args.Length > 4 ? args[4] : null);
                Console.WriteLine("Cached the response of map " + args[1] + ".");
            }
            else if (args.Length >= 2 && args[0] == "read")
            {
                string response = cache.ReadFromCache(args[1], args.Length > 2 ? args[2] : null);
                // A null result means nothing is cached for that request.
                Console.WriteLine(response ?? "No response is cached for that request.");
            }
            else
            {
                Console.Error.WriteLine("Usage: MapCache write MAPID REQUEST RESPONSE [CACHE] | read REQUEST [CACHE]");
                return 2;
            }
            return 0;
        }
    }
}

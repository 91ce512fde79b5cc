/*
 * Stores and fetches serialized map responses in database tables, keyed by a hash of the
 * serialized request. The configuration classes read a default connection type, connection string
 * and table, plus a collection of named caches. SetConfig turns these into a list of cache
 * specifications whose first entry is the unnamed default. ReadFromCache and WriteToCache look up
 * a specification by name and check a connector out of ConnectorPool. They run parameterised SQL
 * whose parameter prefix and date function depend on whether the connection is PostgreSQL, then
 * check the connector back in, or invalidate it and rethrow wrapped on failure. SetConfig must
 * succeed before either call, or the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

using BRARETIA.MapDotNetServer.Common;
using BRARETIA.MapDotNetServer.Common.Caching;
using BRARETIA.MapDotNetServer.Common.Maps;
using BRARETIA.MapDotNetServer.Core.Data;

namespace BRARETIA.MapDotNetServer.Core.Services.DBMapCache
{
    public class CacheConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The addCache, removeCache and clearCaches element names let a configuration file add
        /// named caches and remove or clear ones it inherited.
        /// </summary>
        [ConfigurationPropertyAttribute("caches", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(CacheConfigurationElementCollection),
            AddItemName = "addCache",
            ClearItemsName = "clearCaches",
            RemoveItemName = "removeCache")]
        public CacheConfigurationElementCollection Caches
        {
            get { return (CacheConfigurationElementCollection)base["caches"]; }
            set { base["caches"] = value; }
        }

        /// <summary>
        /// SetConfig passes this to Enum.Parse over ConnectionTypes, so it must name a member of
        /// that enumeration or the whole configuration is rejected.
        /// </summary>
        [ConfigurationProperty("defaultType", IsRequired = true)]
        public string DefaultType
        {
            get { return (string)base["defaultType"]; }
            set { base["defaultType"] = value; }
        }

        /// <summary>
        /// Used for the default cache and for every named cache whose own connection string is
        /// empty.
        /// </summary>
        [ConfigurationProperty("defaultConnectionString", IsRequired = false)]
        public string DefaultConnectionString
        {
            get { return (string)base["defaultConnectionString"]; }
            set { base["defaultConnectionString"] = value; }
        }

        /// <summary>
        /// Used for the default cache and for every named cache whose own table is empty.
        /// </summary>
        [ConfigurationProperty("defaultTable", IsRequired = false)]
        public string DefaultTable
        {
            get { return (string)base["defaultTable"]; }
            set { base["defaultTable"] = value; }
        }
    }

    public class CacheConfigurationElementCollection : ConfigurationElementCollection
    {
        #region ConfigurationElementCollection Override Members
        /// <summary>
        /// Two entries with the same Name are the same key, so a removeCache by that name affects
        /// both uses of it.
        /// </summary>
        override protected object GetElementKey(ConfigurationElement element)
        {
            return ((CacheConfigurationElement)element).Name;    // Name is the key for CacheConfigurationElement
        }

        override protected ConfigurationElement CreateNewElement()
        {
            return new CacheConfigurationElement();
        }

        /// <summary>
        /// The element created for a given element name takes that name as its key.
        /// </summary>
        override protected ConfigurationElement CreateNewElement(string elementName)
        {
            CacheConfigurationElement cce = new CacheConfigurationElement();
            cce.Name = elementName;
            return cce;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // AddRemoveClearMap is what makes the add, remove and clear item names declared on
            // CacheConfigurationSection.Caches take effect.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        public void Add(CacheConfigurationElement cce)
        {
            BaseAdd(cce);
        }

        public void Clear()
        {
            BaseClear();
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }
        #endregion
    }

    /// <summary>
    /// Cache using a database as the data store.
    /// </summary>
    public class DatabaseMapCache : IMapCacheManager
    {

        #region Protected fields

        /// <summary>
        /// After a successful SetConfig, index 0 holds the unnamed default cache and the named
        /// caches follow in configuration order.
        /// </summary>
        protected List<CacheSpecification> CacheList
        {
            get
            {
                return _CacheList;         
            }
        }

        #endregion

        #region Private data


        private List<CacheSpecification> _CacheList = new List<CacheSpecification>();

        #endregion

        #region Infrastructure methods
        /// <summary>
        /// Callers treat a null return as no connector available and then skip the database work
        /// entirely.
        /// </summary>
        protected AbstractDBDataConnector CheckOutConnector(CacheSpecification cache)
        {
            return ConnectorPool.CheckOutDBConnector(cache.ConnectionString, cache.ConnectionType);
        }

        /// <summary>
        /// Used only after a successful command; both cache methods call InvalidateConnector
        /// instead when anything in their try block throws.
        /// </summary>
        protected void CheckInConnector(AbstractDBDataConnector connector)
        {
            ConnectorPool.CheckInConnector(connector);
        }

        protected void InvalidateConnector(AbstractDBDataConnector connector)
        {
            ConnectorPool.InvalidateConnector(connector);
        }

        /// <summary>
        /// A null or empty name selects the default at index 0. Otherwise the search starts at
        /// index 1, so the default's null name is never compared, and the first match wins.
        /// Example: with [default, "tiles", "legend"], "legend" returns index 2 and "roads" throws.
        /// An empty list, meaning SetConfig was never called or failed, throws the configuration
        /// error.
        /// </summary>
        protected CacheSpecification GetCacheSpecification(string cacheName)
        {
            if (CacheList.Count > 0)
            {
                if (string.IsNullOrEmpty(cacheName))
                {
                    return CacheList[0];    // default
                }
                else
                {
                    for (int i = 1; i < CacheList.Count; ++i)
                    {
                        if (CacheList[i].CacheName == cacheName)
                        {
                            return CacheList[i];
                        }
                    }
                    // if we get to here, we did NOT find the cache specified by name.
                    throw new ApplicationException("Invalid cache name \"" + cacheName + "\".");
                }
            }
            else
            {
                throw new ApplicationException("Map cache manager not correctly configured.");
            }
        }
        #endregion

        #region IMapCacheManager members
        /// <summary>
        /// Returns the cached serialized response, or null when no row matches, the item is NULL,
        /// or no connector was obtained. The key is the hash of the request text, so the text
        /// decides a hit, not the parsed request.
        /// </summary>
        public virtual string ReadFromCache(string serializedMapRequest, string cacheName)
        {
            CacheSpecification cs = GetCacheSpecification(cacheName);
            string serializedMapResponse = null;
            string mapRequestHashKey = MDNSerializer.GetStringHashKey(serializedMapRequest);

            // The same prefixed name, ":p1" for PostgreSQL or "@p1" otherwise, is used both in the
            // SQL text and as the parameter's name, so they always agree.
            string p1 = cs.DBParameterNamePrefix + "p1";
            string sql = 
                "SELECT item FROM \"" + cs.Table + "\" WHERE cachekey = " + p1;
            AbstractDBDataConnector dbConn = CheckOutConnector(cs);
            if (dbConn != null)
            {
                try
                {
                    IDbCommand cmd = dbConn.CreateDbCommand(sql);
                    IDbDataParameter param = cmd.CreateParameter();
                    param.ParameterName = p1;
                    param.Direction = ParameterDirection.Input;
                    param.Value = mapRequestHashKey;
                    cmd.Parameters.Add(param);

                    object item = cmd.ExecuteScalar();
                    // A row whose item column is NULL comes back as DBNull and is treated as a
                    // miss rather than failing the string cast.
                    if ((item != null) && (item != System.DBNull.Value))
                    {
                        serializedMapResponse = (string)item;
                    }
                    // Checking in only on the success path leaves a failed connector to the catch
                    // block, which invalidates it instead.
                    CheckInConnector(dbConn);
                }
                catch (Exception ex)
                {
                    InvalidateConnector(dbConn);
                    throw new ApplicationException("Error getting cached response.", ex);
                }
            }
            return serializedMapResponse;
        }

        /// <summary>
        /// Writes the response under the request's hash key by updating an existing row and
        /// inserting only when no row was updated. Both steps run in one transaction. The mapid
        /// column takes mapRequest.Map.ID, and writetime comes from the database clock.
        /// </summary>
        public virtual void WriteToCache(string serializedMapRequest, MapRequest mapRequest, string serializedMapResponse, string cacheName)
        {
            CacheSpecification cs = GetCacheSpecification(cacheName);

            string mapRequestHashKey = MDNSerializer.GetStringHashKey(serializedMapRequest);
            string p1 = cs.DBParameterNamePrefix + "p1";
            string p2 = cs.DBParameterNamePrefix + "p2";
            string p3 = cs.DBParameterNamePrefix + "p3";
            // SQL Server, by default, uses 'getdate()'
            string getDateFn = (cs.ConnectionType == ConnectionDataSourceSpecification.ConnectionTypes.PostgreSQL) ? "localtimestamp" : "getdate()";
            // Two writers of the same new key: on SQL Server the UPDATE keeps the key's range locked
            // until the commit, so the second one waits and updates; on PostgreSQL the second INSERT
            // waits for the first one's row and updates it.
            string lockHint = (cs.ConnectionType == ConnectionDataSourceSpecification.ConnectionTypes.PostgreSQL) ? "" : " WITH (UPDLOCK, HOLDLOCK)";
            // With ON CONFLICT, a PostgreSQL insert that meets a row committed by another writer
            // becomes an update with this call's values instead of failing.
            string onConflict = (cs.ConnectionType == ConnectionDataSourceSpecification.ConnectionTypes.PostgreSQL) ? " ON CONFLICT (cachekey) DO UPDATE SET mapid = EXCLUDED.mapid, item = EXCLUDED.item, writetime = EXCLUDED.writetime" : "";
            string updateSql =
                "UPDATE \"" + cs.Table + "\"" + lockHint + " SET mapid = " + p2 + ", item = " + p3 + ", writetime = " + getDateFn +
                " WHERE cachekey = " + p1;
            string insertSql = 
                "INSERT INTO \"" + cs.Table + "\" (cachekey, mapid, item, writetime) VALUES (" + p1 + "," + p2 + "," + p3 + "," + getDateFn + ")" + onConflict;
            
            AbstractDBDataConnector dbConn = CheckOutConnector(cs);
            if (dbConn != null)
            {
                IDbTransaction transaction = null;
                try
                {
                    IDbCommand cmd = dbConn.CreateDbCommand(updateSql);
                    IDbDataParameter param = cmd.CreateParameter();
                    param.ParameterName = p1;
                    param.Direction = ParameterDirection.Input;
                    param.Value = mapRequestHashKey;
                    cmd.Parameters.Add(param);

                    param = cmd.CreateParameter();
                    param.ParameterName = p2;
                    param.Direction = ParameterDirection.Input;
                    param.Value = mapRequest.Map.ID;
                    cmd.Parameters.Add(param);

                    param = cmd.CreateParameter();
                    param.ParameterName = p3;
                    param.Direction = ParameterDirection.Input;
                    param.Value = serializedMapResponse;    // should be a string
                    cmd.Parameters.Add(param);

                    // The transaction starts only after all parameters are attached, so a failure
                    // while building the command leaves it null and skips the rollback.
                    transaction = cmd.Connection.BeginTransaction();
                    cmd.Transaction = transaction;
                    // ExecuteNonQuery returns the affected row count; zero means the key is
                    // absent, and the same command with its three parameters is reused for the
                    // insert.
                    if (cmd.ExecuteNonQuery() < 1)
                    {
                        cmd.CommandText = insertSql;
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    // Cleared right after commit so that, if CheckInConnector then throws, the
                    // catch block does not try to roll back a committed transaction.
                    transaction = null;
                    CheckInConnector(dbConn);
                }
                catch (Exception ex)
                {
                    // The transaction is null when the failure happened before BeginTransaction,
                    // so there is nothing to roll back. A rollback over a dropped connection throws
                    // too; the connector is invalidated and this write's error reported all the same.
                    if (transaction != null)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                        }
                    }
                    InvalidateConnector(dbConn);
                    throw new ApplicationException("Error saving response to cache.", ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the cache list from a CacheConfigurationSection. Returns false with an empty
        /// list when configObj is null or any connection type fails to parse, and true otherwise.
        /// </summary>
        public virtual bool SetConfig(object configObj)
        {
            // Clearing first drops the previous configuration even when the new one is rejected.
            CacheList.Clear();
            if (configObj == null)
                return false;

            CacheConfigurationSection cs = (CacheConfigurationSection) configObj;

            try
            {
                ConnectionDataSourceSpecification.ConnectionTypes defaultConnType = (ConnectionDataSourceSpecification.ConnectionTypes)Enum.Parse(typeof(ConnectionDataSourceSpecification.ConnectionTypes), cs.DefaultType);
                
                // The default has a null name, so GetCacheSpecification can reach it only through
                // a null or empty cache name.
                CacheList.Add(new CacheSpecification(null, defaultConnType, cs.DefaultConnectionString, cs.DefaultTable));

                CacheConfigurationElementCollection caches = cs.Caches;
                if (caches != null)
                {
                    foreach (CacheConfigurationElement cce in caches)
                    {
                        // Empty per-cache values fall back to the defaults. For example, addCache
                        // name="x" with only table="t2" gets the default type and connection
                        // string but table t2.
                        ConnectionDataSourceSpecification.ConnectionTypes connType =
                            String.IsNullOrEmpty(cce.Type) ? defaultConnType : (ConnectionDataSourceSpecification.ConnectionTypes)Enum.Parse(typeof(ConnectionDataSourceSpecification.ConnectionTypes), cce.Type);
                        CacheList.Add(new CacheSpecification(cce.Name, connType, String.IsNullOrEmpty(cce.ConnectionString) ? cs.DefaultConnectionString : cce.ConnectionString, String.IsNullOrEmpty(cce.Table) ? cs.DefaultTable : cce.Table));
                    }
                }
            }
            catch
            {
                // A failing entry leaves none of the caches added before it in use.
                CacheList.Clear();
                return false;
            }
            return true;
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// Holds the fixed settings of one cache; the values set by the constructor cannot be
        /// changed afterwards.
        /// </summary>
        protected class CacheSpecification
        {
            private string _CacheName;
            private ConnectionDataSourceSpecification.ConnectionTypes _ConnectionType;
            private string _ConnectionString;
            private string _Table;

            public CacheSpecification(string cacheName, ConnectionDataSourceSpecification.ConnectionTypes connectionType, string connectionString, string tableName)
            {
                _CacheName = cacheName;
                _ConnectionType = connectionType;
                _ConnectionString = connectionString;
                _Table = tableName;          
            }

            public string CacheName
            {
                get
                {
                    return _CacheName;
                }
            }

            public ConnectionDataSourceSpecification.ConnectionTypes ConnectionType
            {
                get
                {
                    return _ConnectionType;
                }
            }

            public string ConnectionString
            {
                get
                {
                    return _ConnectionString;
                }
            }

            public string Table
            {
                get
                {
                    return _Table;
                }
            }

            public string DBParameterNamePrefix
            {
                get
                {
                    // Gives ":" for PostgreSQL connections and "@" for all others, matching how
                    // each provider names SQL parameters.
                    return (this.ConnectionType == ConnectionDataSourceSpecification.ConnectionTypes.PostgreSQL) ? ":" : "@";
                }
            }
        }
        #endregion
    }
}

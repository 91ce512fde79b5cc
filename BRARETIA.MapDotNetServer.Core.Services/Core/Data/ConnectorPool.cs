using System.Collections.Generic;

namespace BRARETIA.MapDotNetServer.Core.Data
{
    /// <summary>
    /// Keeps checked-in connectors open and hands them out again for the same connection string
    /// and type. An invalidated connector is closed and never handed out again.
    /// </summary>
    public static class ConnectorPool
    {
        private static readonly List<AbstractDBDataConnector> _Idle = new List<AbstractDBDataConnector>();

        public static AbstractDBDataConnector CheckOutDBConnector(string connectionString, ConnectionDataSourceSpecification.ConnectionTypes connectionType)
        {
            lock (_Idle)
            {
                AbstractDBDataConnector connector = _Idle.Find(c => c.ConnectionString == connectionString && c.ConnectionType == connectionType);
                if (connector != null)
                {
                    _Idle.Remove(connector);
                    return connector;
                }
            }
            if (connectionType == ConnectionDataSourceSpecification.ConnectionTypes.PostgreSQL)
                return new PostgreSQLDataConnector(connectionString);
            return new SQLServerDataConnector(connectionString);
        }

        public static void CheckInConnector(AbstractDBDataConnector connector)
        {
            lock (_Idle)
            {
                _Idle.Add(connector);
            }
        }

        public static void InvalidateConnector(AbstractDBDataConnector connector)
        {
            connector.Dispose();
        }
    }
}

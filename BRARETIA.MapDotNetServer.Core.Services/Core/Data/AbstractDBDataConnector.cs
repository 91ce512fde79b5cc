/*
 * Holds one ADO.NET connection, opened in the constructor and closed by Dispose, and creates
 * commands bound to that connection. The PostgreSQL and SQL Server subclasses only pick the
 * connection class and record the matching connection type. ConnectionString and ConnectionType
 * are copied once at construction, so ConnectorPool can match a connector to a request by these
 * two values without touching the connection.
 */
using System;
using System.Data;

namespace BRARETIA.MapDotNetServer.Core.Data
{
    /// <summary>
    /// A database connection of one connection string and type, opened when it is made, which
    /// hands out commands on that open connection.
    /// </summary>
    public abstract class AbstractDBDataConnector : IDisposable
    {
        private readonly IDbConnection _Connection;

        protected AbstractDBDataConnector(IDbConnection connection, ConnectionDataSourceSpecification.ConnectionTypes connectionType)
        {
            _Connection = connection;
            ConnectionType = connectionType;
            ConnectionString = connection.ConnectionString;
            // Opening here makes a connection failure surface from the constructor, and it means
            // every command from CreateDbCommand is bound to an open connection.
            _Connection.Open();
        }

        public string ConnectionString { get; private set; }

        public ConnectionDataSourceSpecification.ConnectionTypes ConnectionType { get; private set; }

        public IDbCommand CreateDbCommand(string sql)
        {
            IDbCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = sql;
            return cmd;
        }

        public void Dispose()
        {
            _Connection.Dispose();
        }
    }

    public class PostgreSQLDataConnector : AbstractDBDataConnector
    {
        public PostgreSQLDataConnector(string connectionString)
            : base(new Npgsql.NpgsqlConnection(connectionString), ConnectionDataSourceSpecification.ConnectionTypes.PostgreSQL)
        { }
    }

    public class SQLServerDataConnector : AbstractDBDataConnector
    {
        public SQLServerDataConnector(string connectionString)
            : base(new System.Data.SqlClient.SqlConnection(connectionString), ConnectionDataSourceSpecification.ConnectionTypes.SQLServer)
        { }
    }
}

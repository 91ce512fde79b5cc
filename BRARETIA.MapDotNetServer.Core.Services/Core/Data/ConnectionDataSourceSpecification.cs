namespace BRARETIA.MapDotNetServer.Core.Data
{
    public class ConnectionDataSourceSpecification
    {
        /// <summary>
        /// The member names are the connection type names a configuration gives.
        /// </summary>
        public enum ConnectionTypes
        {
            SQLServer,
            PostgreSQL
        }
    }
}

/*
 * Stand-in for the connection library's ERP connection settings (see README.md, "Stand-ins"). The data
 * source names the MariaDB server as SQL Server writes it: host, or host,port.
 */
namespace Fennotor.Connections.Uni
{
    public class UniConnectionInfo
    {
        public UniConnectionInfo(string dataSource, int odbcDriverIndex, int clientNo, int clientYear, int encoding)
        {
            // The ODBC driver and the encoding choose how the real library reaches SQL Server; the stand-in
            // always speaks MySQL's protocol in utf8mb4.
            DataSource = dataSource;
            ClientNo = clientNo;
            ClientYear = clientYear;
        }

        public string DataSource { get; }
        public int ClientNo { get; }
        public int ClientYear { get; }
        public string UserId { get; set; }
        public string Password { get; set; }
    }
}

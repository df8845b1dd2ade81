/*
 * Stand-in for the ERP maker's connection library (see README.md, "Stand-ins"): only the members the
 * sync programs call. Its connections go to the local MariaDB that stands in for the ERP's SQL Server.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Fennotor.Connections
{
    public interface IFennotorConnectionFactory
    {
        /// <summary>
        /// The real database name behind each alias: c (company), t (time and work plans), y (company year).
        /// </summary>
        IReadOnlyDictionary<string, string> DbAliases { get; }

        DbConnection CreateConnection();
    }
}

/*
 * Creates connections and maps a database alias to its real database name.
 */
using System.Data.Common;

namespace Fennotor.WorkPlan.WebSync.Data
{
    public interface IConnectionFactory
    {
        string GetDbName(string dbAlias);
        DbConnection Create();
    }
}

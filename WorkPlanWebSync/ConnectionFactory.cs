/*
 * Adapts an IFennotorConnectionFactory to the IConnectionFactory interface. Alias lookups go to
 * its DbAliases map and connection creation goes to its CreateConnection.
 */
using System.Data.Common;
using Fennotor.Connections;
using Fennotor.WorkPlan.WebSync.Data;

namespace WorkPlanWebSync
{
  /// <summary>
  /// Integration between the WebSync and Connections libraries.
  /// </summary>
  public class ConnectionFactory : IConnectionFactory
  {
    private readonly IFennotorConnectionFactory connectionFactory;

    /// <summary>
    /// The wrapped factory is supplied by the container, which holds it as a singleton.
    /// </summary>
    public ConnectionFactory(IFennotorConnectionFactory connectionFactory)
    {
      this.connectionFactory = connectionFactory;
    }

    public string GetDbName(string dbAlias)
    {
      return connectionFactory.DbAliases[dbAlias];
    }

    public DbConnection Create()
    {
      return connectionFactory.CreateConnection();
    }
  }
}

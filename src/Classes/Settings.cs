/*
 * Supplies the database server's clock and an environment label derived from the connection
 * string. DateTimeNow runs dbo.Lahora() on a new DBContext each time it is read, so every read is
 * a database round trip; getNmServidor returns "Prod" only for one fixed data source and "Homolog"
 * for any other.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;

namespace Ecommerce.Classes
{
    public static class Settings
    {
        public static DateTime DateTimeNow
        {
            get
            {
                using var db = new DBContext();
                // FirstOrDefault gives DateTime.MinValue if the query returns no row.
                return db.Database.SqlQuery<DateTime>("select hora = dbo.Lahora()").FirstOrDefault();
            }
        }

        public static string getNmServidor
        {
            get
            {
                System.Data.SqlClient.SqlConnectionStringBuilder builder = null;
                var entityBuilder = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DBPelvofenParaguai"].ConnectionString);
                builder = new System.Data.SqlClient.SqlConnectionStringBuilder(entityBuilder.ProviderConnectionString);

                // The data source is upper-cased before comparing, so letter case in the
                // connection string does not change the result.
                if (builder.DataSource.ToUpper() != @"DBSERVER.EXAMPLE\INSTANCE")
                {
                    return "Homolog";
                }

                return "Prod";
            }
        }
    }
}

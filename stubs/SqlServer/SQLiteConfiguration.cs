// STAND-IN for SQL Server: SQL Server is not on these machines, so every context of the
// application runs on SQLite (System.Data.SQLite.EF6). This file is the EF6 configuration that
// makes that provider work under Mono.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Ecommerce.Stubs.SqlServer
{
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            // SQLite has no ReadUncommitted; map such levels to the nearest one it has.
            System.Environment.SetEnvironmentVariable("DefaultFlags_SQLiteConnection", "Default, MapIsolationLevels");
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            var services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetProviderFactoryResolver(new SQLiteFactoryResolver());
            AddInterceptor(new TSqlTranslator());
        }

        private class SQLiteFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteProviderFactory.Instance;
                }
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}

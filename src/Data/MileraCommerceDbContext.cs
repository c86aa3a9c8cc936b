/*
 * Entity Framework code-first context over the product, customer, user, cart, cart-line and
 * billing tables. It opens the connection string named in the application configuration.
 */
using Ecommerce.Data.Entities;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Ecommerce.Data
{
    /// <summary>
    /// Store B's data (code first, no initializer: the tables come from database/StoreB.sql).
    /// </summary>
    public class MileraCommerceDbContext : DbContext
    {
        /// <summary>
        /// Runs once for the type. A null initializer means EF never creates, migrates or checks
        /// the schema, so the tables must already exist.
        /// </summary>
        static MileraCommerceDbContext()
        {
            Database.SetInitializer<MileraCommerceDbContext>(null);
        }

        public MileraCommerceDbContext()
            : base("name=MileraCommerceDbContext")
        {
        }

        public DbSet<Product> Products { get; set; }
        public DbSet<Customer> Customers { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Cart> Carts { get; set; }
        public DbSet<CartProduct> CartProducts { get; set; }
        public DbSet<BillingInformation> BillingInformation { get; set; }
        public DbSet<CustomerBilling> CustomerBilling { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Tables keep singular entity names, for example Product rather than Products.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // SQLite, SQL Server's stand-in here, has no money type.
            modelBuilder.Entity<Product>().Property(p => p.FullPrice).HasColumnType("decimal");
            modelBuilder.Entity<Product>().Property(p => p.CurrentPrice).HasColumnType("decimal");
        }
    }
}

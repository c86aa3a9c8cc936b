/*
 * Maps three tables to entity classes through their [Table] names and gives each table its own
 * DbContext on the Database1 connection string. The classes hold only scalar properties, and the
 * int Id becomes each table's key by EF convention.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace ecommerce.Models
{
    // Shop C's data: three code-first contexts on one database (database/ShopC.sql), no initializer.

    [Table("signups")]
    public class signup
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    [Table("Products")]
    public class Product
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Price is a string property, so it is stored and compared as text.
        /// </summary>
        public string Price { get; set; }
        public string Image { get; set; }
        public string IsDeleted { get; set; }
    }

    [Table("Electroes")]
    public class Electro
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Price { get; set; }
        public string Color { get; set; }
        public string Quality { get; set; }
        public string Image { get; set; }
        public string IsDeleted { get; set; }
    }

    public class Database1Entities3 : DbContext
    {
        /// <summary>
        /// Runs once per context type before its first use; with a null initializer EF neither
        /// creates nor checks the schema, so the tables must already match these classes.
        /// </summary>
        static Database1Entities3() { Database.SetInitializer<Database1Entities3>(null); }
        /// <summary>
        /// The name= form requires a Database1 entry among the configured connection strings, or
        /// the context fails.
        /// </summary>
        public Database1Entities3() : base("name=Database1") { }
        public DbSet<signup> signups { get; set; }
    }

    public class Database1Entities5 : DbContext
    {
        static Database1Entities5() { Database.SetInitializer<Database1Entities5>(null); }
        public Database1Entities5() : base("name=Database1") { }
        public DbSet<Product> Products { get; set; }
    }

    public class Database1Entities6 : DbContext
    {
        static Database1Entities6() { Database.SetInitializer<Database1Entities6>(null); }
        public Database1Entities6() : base("name=Database1") { }
        public DbSet<Electro> Electroes { get; set; }
    }
}

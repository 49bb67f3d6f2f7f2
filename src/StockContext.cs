/*
 * Entity Framework context that loads and saves Products rows through the StockDBConnection
 * configuration entry.
 */
using System.Data.Entity;
using aaaa;

public class StockContext : DbContext
{
    public DbSet<Products> Products { get; set; }

    public StockContext() : base("name=StockDBConnection") { }
}

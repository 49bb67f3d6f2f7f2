/*
 * Entity Framework context for Kullanici rows; the "name=" form requires an UrunDBEntities
 * connection string in configuration.
 */
using System.Data.Entity;
using aaaa;

public class UserModel : DbContext
{
    public DbSet<Kullanici> Kullanici { get; set; }

    public UserModel() : base("name=UrunDBEntities") { }
}

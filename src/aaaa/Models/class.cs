/*
 * Defines the entity context and the two customer shapes used by the site. Database1Entities3 gets
 * its connection from the connection string named Database1Entities3 and exposes the customs set.
 * custom repeats customer's fields and adds room. Every Required attribute uses the same message
 * text, whatever the field.
 */
namespace aaaa.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Web;

    public class customer
    {
        public int Id { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String firstname { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String lastname { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String username { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String password { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String picture { get; set; }

    }

    public class Database1Entities3 : DbContext
    {
        public Database1Entities3()
            : base("name=Database1Entities3")
        {
        }
        /// <summary>
        /// The controller's loogin, checkuser and delete actions query this set.
        /// </summary>
        public DbSet<custom> customs{get;set;}
        /// <summary>
        /// Throwing here stops Entity Framework from building the model from these classes, so the
        /// context works only with a model supplied through the named connection string.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
            

    } 
    public class custom
    {
        public int Id { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String firstname { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String lastname { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String username { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String password { get; set; }
        [Required(ErrorMessage = "must enter first name ")]
        public String picture { get; set; }
        public int room { get; set; }
    }


}

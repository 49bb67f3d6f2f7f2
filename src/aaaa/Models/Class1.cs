/*
 * Adds one custom record through a new Database1Entities3 context, saves it at once and disposes
 * the context.
 */
namespace aaaa.Models
{
    public class Class1 : Interface1
    {
        public void save(custom s)
        {
            using (Database1Entities3 db = new Database1Entities3())
            {
                db.customs.Add(s);
                db.SaveChanges();
            }
        }
    }
}

/*
 * The contract for saving one custom record, which Class1 implements.
 */
namespace aaaa.Models
{
    public interface Interface1
    {
        void save(custom s);
    }
}

/*
 * Plain data holder with an integer id, two strings and an optional integer.
 */
namespace aaaa
{
    using System;
    
    public class Kullanici
    {
        public int id { get; set; }
        public string KullaniciAdi { get; set; }
        public string Sifre { get; set; }
        /// <summary>
        /// Defaults to null, not zero, when never set.
        /// </summary>
        public Nullable<int> Yetki { get; set; }
    }
}

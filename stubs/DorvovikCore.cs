// Stand-in for Dorvovik_Core, the maker's core plugin: its settings registry and window flag.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace Dorvovik_Core
{
    public record KayitliAyar(string Kategori, string Ad, string Aciklama, object Ayar, float? Min, float? Max);

    public class CorePlugin : BaseUnityPlugin
    {
        public static bool HariciPencereAcik = false;
        public static readonly List<KayitliAyar> Ayarlar = new List<KayitliAyar>();

        public static void AyarEkle<T>(string kategori, string ad, string aciklama, ConfigEntry<T> ayar)
        {
            Ayarlar.Add(new KayitliAyar(kategori, ad, aciklama, ayar, null, null));
        }

        public static void AyarEkle(string kategori, string ad, string aciklama, ConfigEntry<float> ayar, float min, float max)
        {
            Ayarlar.Add(new KayitliAyar(kategori, ad, aciklama, ayar, min, max));
        }

        public static bool HerhangiPencereAcikMi() => HariciPencereAcik;
    }
}

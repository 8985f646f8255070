/*
 * The 15 chest categories: their names, shown in the hover text and the picker, and the category
 * of an item, used by the room sort and the backpack unload. Equipment and food go by item type;
 * materials go by words in their name. 0 means no category.
 */
using System.Linq;

namespace TelroVo
{
    public static class EsyaKategorileri
    {
        private static readonly string[] Adlar = { "Atanmamis", "Silahlar", "Zirhlar", "Kalkanlar", "Oklar", "Aletler", "Yiyecekler", "Baliklar", "Ganimetler", "Aksesuarlar", "Odun", "Tas", "Madenler", "Metal Kulceler", "Deri ve Post", "Diger Malzemeler" };

        /// <summary>
        /// Material words for categories 10 to 14, tried in that order, so "ironore" is an ore
        /// and "iron" an ingot.
        /// </summary>
        private static readonly string[][] MalzemeKelimeleri =
        {
            new[] { "wood" },
            new[] { "stone", "flint", "obsidian" },
            new[] { "ore", "scrap" },
            new[] { "copper", "tin", "bronze", "iron", "silver", "blackmetal", "flametal" },
            new[] { "hide", "leather", "pelt", "scale" },
        };

        public static string KategoriAdi(int no)
        {
            return no >= 0 && no < Adlar.Length ? Adlar[no] : Adlar[0];
        }

        public static int KategoriBul(ItemDrop.ItemData item)
        {
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow: return 1;
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Hands:
                case ItemDrop.ItemData.ItemType.Shoulder: return 2;
                case ItemDrop.ItemData.ItemType.Shield: return 3;
                case ItemDrop.ItemData.ItemType.Ammo: return 4;
                case ItemDrop.ItemData.ItemType.Tool:
                case ItemDrop.ItemData.ItemType.Torch: return 5;
                case ItemDrop.ItemData.ItemType.Consumable: return 6;
                case ItemDrop.ItemData.ItemType.Fish: return 7;
                case ItemDrop.ItemData.ItemType.Trophy: return 8;
                case ItemDrop.ItemData.ItemType.Utility: return 9;
                case ItemDrop.ItemData.ItemType.Material:
                    string ad = item.m_shared.m_name.ToLowerInvariant();
                    for (int i = 0; i < MalzemeKelimeleri.Length; i++)
                    {
                        if (MalzemeKelimeleri[i].Any(k => ad.Contains(k))) return 10 + i;
                    }
                    return 15;
                default: return 0;
            }
        }
    }
}

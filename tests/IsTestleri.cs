// One test a job, through the plugin as the loader and the game join it.
using System.Linq;
using Dorvovik_Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tip = ItemDrop.ItemData.ItemType;

namespace TelroVo.Tests
{
    public class IsTestleri : SahneTesti
    {
        // The picker's top left corner on the stand-in's 1920x1080 screen.
        private const float X = 630f, Y = 350f;

        public IsTestleri(Eklenti eklenti) : base(eklenti) { }

        [Fact]
        public void AwakeAyarlariBaglarVeCoreaKaydeder()
        {
            // The defaults come straight from Bind, which here always gives the default. Six
            // settings are registered, two of them floats with ranges.
            Assert.Equal(KeyCode.L, SmartChestsPlugin.SandikNumaraTusu.Value);
            Assert.Equal(50f, SmartChestsPlugin.EvBosaltMenzili.Value);
            Assert.Equal(6, CorePlugin.Ayarlar.Count);
            KayitliAyar oda = CorePlugin.Ayarlar.Single(a => a.Ayar == SmartChestsPlugin.OdaDuzenleMenzili);
            Assert.Equal((5f, 40f), (oda.Min.Value, oda.Max.Value));
            KayitliAyar ev = CorePlugin.Ayarlar.Single(a => a.Ayar == SmartChestsPlugin.EvBosaltMenzili);
            Assert.Equal((10f, 75f), (ev.Min.Value, ev.Max.Value));
        }

        [Fact]
        public void EkrandakiSandikKullanimdaSayilir()
        {
            // Neither chest has InUse set in its data, so the stub's IsInUse alone would give
            // false for both. Only the chest shown on screen is expected to count as in use.
            Container acik = Sandik(2f, 1), diger = Sandik(3f, 1);
            EnvanterEkrani(out _, out _).SandikGoster(acik);
            Assert.True(acik.IsInUse());
            Assert.False(diger.IsInUse());
        }

        [Fact]
        public void KullanimdaIsaretliSandigaAcmaIzinVerilir()
        {
            Container s = Sandik(2f, 1);
            Zdo(s).Set("InUse", 1);
            s.RPC_RequestOpen(1, 1);
            Assert.True(s.AcmaVerildi);

            // With the mod switched off, the stub's own rule holds again, and a chest marked InUse
            // refuses the request.
            SmartChestsPlugin.ModAktif.Value = false;
            Zdo(s).Set("InUse", 1);
            s.RPC_RequestOpen(1, 1);
            Assert.False(s.AcmaVerildi);
        }

        [Fact]
        public void UzerineGelinceKategoriVeTuslarYazilir()
        {
            // Category 10 shows as Odun from EsyaKategorileri.KategoriAdi, followed by the key
            // hints.
            Assert.Equal("Sandik 2\n<color=yellow>[Odun]</color>\n[<color=orange>L</color>] Kategori Sec | [<color=orange>G</color>] Duzenle | [<color=orange>\"</color>] Bosalt", Sandik(2f, 10).GetHoverText());
        }

        [Fact]
        public void SecimPenceresiLIleAcilirEscKapatVeLIleKapanir()
        {
            oyuncu.bakilan = Sandik(2f, 0).gameObject;
            Kare(KeyCode.L);
            Assert.True(CorePlugin.HariciPencereAcik);
            // The cursor starts Locked here, so None shows that the picker freed it.
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Kare(KeyCode.Escape);
            Assert.False(CorePlugin.HariciPencereAcik);

            Kare(KeyCode.L);
            // Near the top right corner of the 660-wide picker is the close button.
            Tikla(X + 600f, Y + 15f);
            Assert.False(CorePlugin.HariciPencereAcik);

            // Two L presses in a row first open the picker and then close it.
            Kare(KeyCode.L);
            Kare(KeyCode.L);
            Assert.False(CorePlugin.HariciPencereAcik);
        }

        [Fact]
        public void DugmeSandigiEtiketlerSifirlaGeriAlir()
        {
            Container s = Sandik(2f, 0);
            // Peer 2 owns the chest, so the later IsOwner check shows that the click took the
            // chest over before writing.
            Zdo(s).Sahip = 2;
            oyuncu.bakilan = s.gameObject;
            Kare(KeyCode.L);
            // Button 11: column 1, row 2.
            Tikla(X + 15f + 320f + 5f, Y + 46f + 68f + 5f);
            Assert.Equal(11, Zdo(s).GetInt("Dorvovik_SandikNo"));
            Assert.True(s.GetComponent<ZNetView>().IsOwner());
            Assert.Equal("Sandik: " + EsyaKategorileri.KategoriAdi(11), oyuncu.Mesajlar.Last());
            Assert.False(CorePlugin.HariciPencereAcik);

            Kare(KeyCode.L);
            // The reset button near the bottom left sets the category back to 0.
            Tikla(X + 20f, Y + 340f);
            Assert.Equal(0, Zdo(s).GetInt("Dorvovik_SandikNo"));
        }

        [Fact]
        public void OdaDuzenlemeEsyalariKategoriSandiklarinaTasir()
        {
            Container odun = Sandik(4f, 10), yiyecek = Sandik(8f, 6), tas = Sandik(12f, 11);
            // Wood and stone sit in the food chest; the raspberry is food and belongs there.
            yiyecek.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 30, 0, 0));
            yiyecek.GetInventory().AddItem(Esya("$item_stone", Tip.Material, 5, 1, 0));
            yiyecek.GetInventory().AddItem(Esya("$item_raspberry", Tip.Consumable, 3, 2, 0));
            Kare(KeyCode.G);
            Assert.Equal(30, Adet(odun.GetInventory(), "$item_wood"));
            Assert.Equal(5, Adet(tas.GetInventory(), "$item_stone"));
            Assert.Equal(new[] { "$item_raspberry" }, yiyecek.GetInventory().GetAllItems().Select(e => e.m_shared.m_name));
            // Two groups moved, the 30 wood and the 5 stone, and the wood chest was saved once.
            Assert.Equal("2 esya grubu silinmeden sandiklara tasindi!", oyuncu.Mesajlar.Last());
            Assert.Equal(1, odun.KayitSayisi);
        }

        [Fact]
        public void CantaBosaltmaIlkSatirKusanilmisVeOkDisindakileriAktarir()
        {
            Container odun = Sandik(4f, 10);
            Inventory canta = oyuncu.GetInventory();
            // Wood in row 0 is expected to stay and wood in row 1 to move, so only 20 reach the
            // chest.
            canta.AddItem(Esya("$item_wood", Tip.Material, 10, 0, 0));
            canta.AddItem(Esya("$item_wood", Tip.Material, 20, 0, 1));
            canta.AddItem(Esya("$item_arrow_wood", Tip.Ammo, 40, 1, 1));
            // KategoriBul goes by item type first, so this helmet is category 2 whatever its name.
            ItemDrop.ItemData kask = Esya("$item_wood", Tip.Helmet, 1, 2, 1);
            kask.m_equipped = true;
            canta.AddItem(kask);
            Kare(KeyCode.BackQuote);
            Assert.Equal(20, Adet(odun.GetInventory(), "$item_wood"));
            // Three items stay: the row-0 wood, the arrows and the worn helmet.
            Assert.Equal(3, canta.NrOfItems());
            Assert.Equal("1 grup esya guvenle sandiklara aktarildi!", oyuncu.Mesajlar.Last());
            Assert.Equal(1, odun.KayitSayisi);
        }

        [Fact]
        public void CopYuvasiBuyutulurVeIkonEklenir()
        {
            EnvanterEkrani(out RectTransform panel, out RectTransform copYeri);
            Kare();
            // The panel height goes from 500 to 568. The slot moves from -450 to -496 and grows
            // from 100 by 40 to 214 by 52.
            Assert.Equal(568f, panel.sizeDelta.y);
            Assert.Equal((-496f, 214f, 52f), (copYeri.anchoredPosition.y, copYeri.sizeDelta.x, copYeri.sizeDelta.y));
            Assert.Equal("      COP KUTUSU", copYeri.GetComponentInChildren<Text>().text);
            // A new child named CopIkon carries the icon's sprite.
            Assert.Equal("Trash_Icon", copYeri.Find("CopIkon").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void CopYuvasinaBirakilanSandikEsyasiOyuncuyaGecer()
        {
            Container s = Sandik(2f, 1);
            ItemDrop.ItemData esya = Esya("$item_wood", Tip.Material, 5, 0, 0);
            s.GetInventory().AddItem(esya);
            InventoryGui gui = EnvanterEkrani(out _, out RectTransform copYeri);
            gui.SandikGoster(s);
            // The first frame with the chest shown sets up the slot; the drag and release come in
            // the second frame.
            Kare();
            gui.Surukle(esya, s.GetInventory());
            Input.mousePosition = copYeri.EkranYeri;
            Input.solTusBirakildi = true;
            Kare();
            Assert.Empty(s.GetInventory().GetAllItems());
            Assert.Contains(esya, oyuncu.GetInventory().GetAllItems());
            // After the drop the dragged item counts as the player's, and the chest was saved
            // exactly once.
            Assert.Same(oyuncu.GetInventory(), gui.SuruklenenEnvanter);
            Assert.Equal(1, s.KayitSayisi);
        }
    }
}

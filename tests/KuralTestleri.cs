// The rules and branches that the jobs rest on, related cases grouped.
using System.Linq;
using Dorvovik_Core;
using UnityEngine;
using Xunit;
using Tip = ItemDrop.ItemData.ItemType;

namespace TelroVo.Tests
{
    /// <summary>
    /// Each test starts from the scene the base constructor rebuilds: only the plugin's host object
    /// survives, every window flag is cleared, the mod is switched on and a fresh local player is
    /// set.
    /// </summary>
    public class KuralTestleri : SahneTesti
    {
        public KuralTestleri(Eklenti eklenti) : base(eklenti) { }

        [Fact]
        public void ModKapaliykenYamalarVeTuslarEtkisiz()
        {
            // With the mod switched off, hover text must stay the bare object name that Sandik
            // builds from the distance, and the sort, room and unload keys must open no window and
            // send no message.
            SmartChestsPlugin.ModAktif.Value = false;
            Container s = Sandik(2f, 10);
            Assert.Equal("Sandik 2", s.GetHoverText());
            oyuncu.bakilan = s.gameObject;
            Kare(KeyCode.L);
            Kare(KeyCode.G);
            Kare(KeyCode.BackQuote);
            Assert.False(CorePlugin.HariciPencereAcik);
            Assert.Empty(oyuncu.Mesajlar);

            // Even showing a chest on a freshly built inventory screen must not mark it as in use
            // while the mod is off.
            EnvanterEkrani(out _, out _).SandikGoster(s);
            Assert.False(s.IsInUse());
        }

        [Fact]
        public void UygunOlmayanSandiklarBosaltmayaKatilmaz()
        {
            // Each chest but uygun breaks one condition: it is 60 units away, has number 0, was
            // not placed by the player, has its body collider off, is inactive, sits under a
            // Character, or has owner 2.
            Container uzak = Sandik(60f, 10), etiketsiz = Sandik(1f, 0), yabanci = Sandik(2f, 10);
            Container carpismasiz = Sandik(3f, 10), pasif = Sandik(4f, 10), karakterde = Sandik(5f, 10), komsu = Sandik(6f, 10);
            Container uygun = Sandik(20f, 10);
            etiketsiz.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 1, 0, 0));
            yabanci.GetComponent<Piece>().oyuncuKoydu = false;
            carpismasiz.transform.Find("Govde").gameObject.SetActive(false);
            pasif.gameObject.SetActive(false);
            karakterde.transform.SetParent(new GameObject("Karakter").AddComponent<Character>().transform);
            Zdo(komsu).Sahip = 2;
            // Ten wood sit in the bag at cell (0,1), so only one stack is moved.
            oyuncu.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 10, 0, 1));

            Kare(KeyCode.BackQuote);
            Assert.Equal(10, Adet(uygun.GetInventory(), "$item_wood"));
            // The chest with number 0 keeps its single wood and gains none.
            Assert.Equal(1, Adet(etiketsiz.GetInventory(), "$item_wood"));
            // The sum over all the other chests is 10, which equals uygun's share, so none of the
            // excluded chests received any wood.
            Assert.Equal(10, new[] { uzak, yabanci, carpismasiz, pasif, karakterde, komsu, uygun }.Sum(c => Adet(c.GetInventory(), "$item_wood")));
        }

        [Fact]
        public void OdaDuzenlemeBaskasininSandiginaDokunmaz()
        {
            // The food chest has number 6, while both komsu and odun have number 10; only odun
            // should receive the wood, because komsu has another owner.
            Container yiyecek = Sandik(2f, 6), komsu = Sandik(4f, 10), odun = Sandik(6f, 10);
            Zdo(komsu).Sahip = 2;
            komsu.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 7, 0, 0));
            komsu.GetInventory().AddItem(Esya("$item_raspberry", Tip.Consumable, 3, 1, 0));
            yiyecek.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 20, 0, 0));
            Kare(KeyCode.G);
            Assert.Equal(20, Adet(odun.GetInventory(), "$item_wood"));
            // komsu still holds exactly its own wood and raspberry stacks, and its KayitSayisi
            // stays 0.
            Assert.Equal(2, komsu.GetInventory().NrOfItems());
            Assert.Equal(0, komsu.KayitSayisi);
        }

        [Fact]
        public void OdaDuzenlemeYiginiDoldururBolerVeKopyalamaz()
        {
            // With widths and heights of 1, dolu and yarim are one-cell chests. Fifty fine wood at
            // the default limit of 50 fill dolu completely.
            Container dolu = Sandik(1f, 10, 1, 1), yarim = Sandik(2f, 10, 1, 1), bos = Sandik(3f, 10), sonraki = Sandik(4f, 10), yiyecek = Sandik(5f, 6);
            dolu.GetInventory().AddItem(Esya("$item_finewood", Tip.Material, 50, 0, 0));
            yarim.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 45, 0, 0));
            yiyecek.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 30, 0, 0));
            Kare(KeyCode.G);
            // The 30 wood pass the full chest and go 5 on top of 45 and 25 into a new cell.
            Assert.Equal(50, Adet(yarim.GetInventory(), "$item_wood"));
            Assert.Equal(25, Adet(bos.GetInventory(), "$item_wood"));
            // Once bos takes the remaining 25, placement stops, so sonraki is never touched.
            Assert.Empty(sonraki.GetInventory().GetAllItems());
            Assert.Empty(yiyecek.GetInventory().GetAllItems());
            // The two groups are the 5 wood and the 25 wood moved.
            Assert.Equal("2 esya grubu silinmeden sandiklara tasindi!", oyuncu.Mesajlar.Last());
        }

        [Fact]
        public void CantaBosaltmaYiginiDoldururDoluSandigiAtlarVeBoler()
        {
            // This repeats the room test with the bag as the source, so both paths must split
            // stacks in the same way.
            Container dolu = Sandik(1f, 10, 1, 1), yarim = Sandik(2f, 10, 1, 1), bos = Sandik(3f, 10), sonraki = Sandik(4f, 10);
            dolu.GetInventory().AddItem(Esya("$item_stone", Tip.Material, 50, 0, 0));
            yarim.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 45, 0, 0));
            oyuncu.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 30, 0, 1));
            Kare(KeyCode.BackQuote);
            Assert.Equal(50, Adet(yarim.GetInventory(), "$item_wood"));
            Assert.Equal(25, Adet(bos.GetInventory(), "$item_wood"));
            Assert.Empty(sonraki.GetInventory().GetAllItems());
            Assert.Equal(0, oyuncu.GetInventory().NrOfItems());
            // The full chest that is skipped counts 0, and each chest that receives wood counts 1.
            Assert.Equal((0, 1, 1), (dolu.KayitSayisi, yarim.KayitSayisi, bos.KayitSayisi));
            Assert.Equal("2 grup esya guvenle sandiklara aktarildi!", oyuncu.Mesajlar.Last());
        }

        [Fact]
        public void BosaltmaTirnakTuslariylaCalisirVeTekrariYoksayar()
        {
            Kare(KeyCode.Quote);
            Assert.Single(oyuncu.Mesajlar);
            // The DoubleQuote press comes only 0.1 s after the Quote press, so it must be ignored
            // as a repeat.
            Time.time += 0.1f;
            Input.basilanlar.Add(KeyCode.DoubleQuote);
            Motor.Kare();
            Assert.Single(oyuncu.Mesajlar);
            // Kare advances time by a whole second, so this press counts and produces a second
            // message.
            Kare(KeyCode.DoubleQuote);
            // A typed double-quote character with no key held also triggers unloading, which
            // brings the message count to 3.
            Input.inputString = "\"";
            Kare();
            Assert.Equal(3, oyuncu.Mesajlar.Count);
        }

        [Fact]
        public void BaskaPencereAcikkenTuslarCalismaz()
        {
            oyuncu.bakilan = Sandik(2f, 10).gameObject;
            // The text input, the minimap and the inventory screen are each opened in turn, and
            // each one alone must block all three keys.
            foreach (System.Action<bool> ac in new System.Action<bool>[] { a => TextInput.Gorunur = a, a => Minimap.Acik = a, a => InventoryGui.Gorunur = a })
            {
                ac(true);
                Kare(KeyCode.L);
                Kare(KeyCode.G);
                Kare(KeyCode.BackQuote);
                ac(false);
            }
            Assert.False(CorePlugin.HariciPencereAcik);
            Assert.Empty(oyuncu.Mesajlar);

            // The open picker raises the core window flag, which holds the sort and unload keys.
            Kare(KeyCode.L);
            Kare(KeyCode.G);
            Kare(KeyCode.BackQuote);
            Assert.Empty(oyuncu.Mesajlar);
        }

        [Fact]
        public void GecersizSandiginPenceresiKendiKapanir()
        {
            Container s = Sandik(2f, 10);
            oyuncu.bakilan = s.gameObject;
            Kare(KeyCode.L);
            // Once the chest's network view is invalidated, the next frame must close the picker
            // and clear the window flag.
            s.GetComponent<ZNetView>().Gecersizlestir();
            Kare();
            Assert.False(CorePlugin.HariciPencereAcik);
        }

        [Fact]
        public void KategoriBulHerKategoriyeBirEsyaVerir()
        {
            var esyalar = new (Tip, string)[]
            {
                (Tip.None, "$item_yok"), (Tip.TwoHandedWeapon, "$item_sledge"), (Tip.Legs, "$item_pants"), (Tip.Shield, "$item_shield"),
                (Tip.Ammo, "$item_arrow"), (Tip.Torch, "$item_torch"), (Tip.Consumable, "$item_bread"), (Tip.Fish, "$item_fish1"),
                (Tip.Trophy, "$item_trophy_boar"), (Tip.Utility, "$item_belt"), (Tip.Material, "$item_finewood"), (Tip.Material, "$item_flint"),
                (Tip.Material, "$item_ironore"), (Tip.Material, "$item_iron"), (Tip.Material, "$item_deerhide"), (Tip.Material, "$item_resin"),
            };
            // The results must be 0 to 15 in order, so each category gets one item; the Material
            // entries split into separate categories by their names.
            Assert.Equal(Enumerable.Range(0, 16), esyalar.Select(e => EsyaKategorileri.KategoriBul(Esya(e.Item2, e.Item1, 1, 0, 0))));
        }
    }
}

// The tests' host: loads the plugin once per run, as BepInEx does, and builds a fresh scene for each test.
using System.Linq;
using Dorvovik_Core;
using TelroVo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TelroVo.Tests
{
    /// <summary>
    /// The plugin is added once, so its Awake applies the Harmony patches once per run.
    /// </summary>
    public class Eklenti
    {
        public readonly GameObject Nesne = new GameObject("BepInEx");
        public Eklenti() { Nesne.AddComponent<SmartChestsPlugin>(); }
    }

    [CollectionDefinition("Eklenti")]
    public class EklentiKoleksiyonu : ICollectionFixture<Eklenti> { }

    [Collection("Eklenti")]
    public abstract class SahneTesti
    {
        protected readonly Player oyuncu;

        protected SahneTesti(Eklenti eklenti)
        {
            Motor.Nesneler.RemoveAll(g => g != eklenti.Nesne);
            InventoryGui.Gorunur = TextInput.Gorunur = Minimap.Acik = CorePlugin.HariciPencereAcik = false;
            InventoryGui.instance = null;
            SmartChestsPlugin.ModAktif.Value = true;
            oyuncu = new GameObject("Oyuncu").AddComponent<Player>();
            Player.m_localPlayer = oyuncu;
            // Closes a picker left open by an earlier test.
            Kare(KeyCode.Escape);
        }

        /// <summary>Runs one frame one second after the last, with the given keys down.</summary>
        protected static void Kare(params KeyCode[] tuslar)
        {
            Time.time += 1f;
            foreach (KeyCode t in tuslar) Input.basilanlar.Add(t);
            Motor.Kare();
        }

        protected static void Tikla(float x, float y)
        {
            Input.tiklama = new Vector2(x, y);
            Kare();
        }

        protected static ItemDrop.ItemData Esya(string ad, ItemDrop.ItemData.ItemType tip, int adet, int x, int y, int enFazla = 50)
        {
            var e = new ItemDrop.ItemData { m_stack = adet, m_gridPos = new Vector2i(x, y) };
            e.m_shared = new ItemDrop.ItemData.SharedData { m_name = ad, m_itemType = tip, m_maxStackSize = enFazla };
            return e;
        }

        protected static Container Sandik(float uzaklik, int no, int genislik = 5, int yukseklik = 2)
        {
            var go = new GameObject("Sandik " + uzaklik);
            go.transform.position = new Vector3(uzaklik, 0f, 0f);
            go.AddComponent<Piece>();
            go.AddComponent<ZNetView>().GetZDO().Set("Dorvovik_SandikNo", no);
            new GameObject("Govde").transform.SetParent(go.transform);
            go.transform.Find("Govde").gameObject.AddComponent<Collider>();
            Container s = go.AddComponent<Container>();
            s.envanter = new Inventory(genislik, yukseklik);
            return s;
        }

        protected static ZDO Zdo(Container s) => s.GetComponent<ZNetView>().GetZDO();

        protected static int Adet(Inventory inv, string ad) => inv.GetAllItems().Where(e => e.m_shared.m_name == ad).Sum(e => e.m_stack);

        protected static RectTransform Arayuz(string ad, Transform ust, float y, float genislik, float yukseklik)
        {
            var rt = (RectTransform)new GameObject(ad, typeof(RectTransform)).transform;
            rt.SetParent(ust, false);
            rt.anchoredPosition = new Vector2(0f, y);
            rt.sizeDelta = new Vector2(genislik, yukseklik);
            return rt;
        }

        /// <summary>
        /// The inventory screen, shown: the player grid, the side panel, its trash slot with a
        /// label, and a trash icon.
        /// </summary>
        protected static InventoryGui EnvanterEkrani(out RectTransform panel, out RectTransform copYeri)
        {
            InventoryGui gui = new GameObject("InventoryGui", typeof(RectTransform)).AddComponent<InventoryGui>();
            gui.m_player = Arayuz("Player", gui.transform, 0f, 600f, 300f);
            panel = Arayuz("Panel", gui.transform, 0f, 250f, 500f);
            copYeri = Arayuz("Trash", panel, -450f, 100f, 40f);
            Arayuz("Label", copYeri, 0f, 100f, 20f).gameObject.AddComponent<Text>().text = "Cop";
            Arayuz("Ikon", gui.transform, 0f, 32f, 32f).gameObject.AddComponent<Image>().sprite = new Sprite { name = "Trash_Icon" };
            InventoryGui.Gorunur = true;
            return gui;
        }
    }
}

/*
 * Sorts items into nearby chests by a category number stored on each chest's ZDO under
 * "Dorvovik_SandikNo", where 0 means unassigned. Update reacts to three keys: one opens a category
 * window, one re-sorts every chest in range, and one empties the player's bag into chests. The
 * window's state lives in seciliSandik, which Update sets and OnGUI draws from and clears. Both
 * sorting paths collect chests with UygunSandiklariBul, which also numbers unassigned chests that
 * hold items. They then place stacks with SandigaTemizEkle and persist each chest with
 * SandikKaydet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Dorvovik_Core;

namespace TelroVo
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core", BepInDependency.DependencyFlags.HardDependency)]
    public class SmartChestsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string ModGUID = "com.dorvovik.smartchests";
        public const string ModName = "TelroVo";
        public const string ModVersion = "1.2.1"; 

        // Konfigürasyonlar
        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<KeyCode> SandikNumaraTusu;
        public static ConfigEntry<KeyCode> OdaDuzenleTusu;
        public static ConfigEntry<KeyCode> EvBosaltTusu;
        public static ConfigEntry<float> OdaDuzenleMenzili;
        public static ConfigEntry<float> EvBosaltMenzili;

        /// <summary>
        /// A non-null value means the category window is open for this chest's network view;
        /// PencereyiKapat is the only place that clears it.
        /// </summary>
        private static ZNetView seciliSandik = null;

        // GUI Renk Dokuları (Tema İçin)
        private static Texture2D arkaPlanDoku;
        /// <summary>
        /// Both textures are built lazily on the first OnGUI frame that shows the window and are
        /// kept for later frames.
        /// </summary>
        private static Texture2D baslikDoku;

        private void Awake()
        {
            // Every entry is read through .Value at the point of use, so changes made at runtime
            // take effect on the next frame.
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Akilli Sandik sistemini acar/kapatir");
            SandikNumaraTusu = Config.Bind("Kontroller", "SandikNumaraTusu", KeyCode.L, "Baktiginiz sandikta 15 kategorilik secim penceresini acma tusu");
            OdaDuzenleTusu = Config.Bind("Kontroller", "OdaDuzenleTusu", KeyCode.G, "Cevredeki sandiklari duzenleme tusu");
            EvBosaltTusu = Config.Bind("Kontroller", "EvBosaltTusu", KeyCode.BackQuote, "Sandiga bakmadan uzerinizdeki esyalari eve bosaltma tusu");
            // Bind sets no acceptable range; the 5–40 and 10–75 bounds appear only as arguments to
            // the AyarEkle calls below.
            OdaDuzenleMenzili = Config.Bind("Menziller", "OdaDuzenleMenzili", 25f, "Oda ici sandik duzenleme mesafesi (5m - 40m)");
            EvBosaltMenzili = Config.Bind("Menziller", "EvBosaltMenzili", 50f, "Ev disindan envanter bosaltma mesafesi (10m - 75m)");

            // Merkezi Ayarlar Menüsüne Kaydet
            CorePlugin.AyarEkle("Akilli Sandiklar", "Mod Aktif", "15 kategorili akilli sandik agini aktif eder.", ModAktif);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Sandik Secim Penceresi Tusu", "Baktiginiz sandikta kategori secim penceresini acar.", SandikNumaraTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Oda Duzenle Tusu", "Menzildeki tum sandiklari duzenler.", OdaDuzenleTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Ev Bosaltma Tusu", "Sandiga bakmadan cantanizi sandiklara dagitir.", EvBosaltTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Oda Duzenleme Menzili (m)", "Sandik duzenleme yaricapi (5m - 40m).", OdaDuzenleMenzili, 5f, 40f);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Ev Bosaltma Menzili (m)", "Uzaktan envanter bosaltma yaricapi (10m - 75m).", EvBosaltMenzili, 10f, 75f);

            // Passing this type patches only the Harmony attributes declared on this class, which
            // is the SandikEtiketi postfix.
            new Harmony(ModGUID).PatchAll(typeof(SmartChestsPlugin));
        }

        /// <summary>
        /// Runs after the game builds a chest's hover text and appends the category and key hints
        /// to the returned string.
        /// </summary>
        [HarmonyPatch(typeof(Container), "GetHoverText")]
        [HarmonyPostfix]
        private static void SandikEtiketi(Container __instance, ref string __result)
        {
            if (!ModAktif.Value) return;
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                int no = nview.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                // The third hint is a literal quote character because Update always accepts
                // KeyCode.Quote for emptying, whatever EvBosaltTusu is set to.
                __result += $"\n<color=yellow>[{EsyaKategorileri.KategoriAdi(no)}]</color>\n[<color=orange>{SandikNumaraTusu.Value}</color>] Kategori Sec | [<color=orange>{OdaDuzenleTusu.Value}</color>] Duzenle | [<color=orange>\"</color>] Bosalt";
            }
        }

        private void Update()
        {
            if (!ModAktif.Value || Player.m_localPlayer == null) return;

            // Pressing the key again while a chest is selected closes the window instead of
            // opening a new one.
            if (Input.GetKeyDown(SandikNumaraTusu.Value) && !TextInput.IsVisible() && !Minimap.IsOpen() && !InventoryGui.IsVisible())
            {
                if (seciliSandik != null) { PencereyiKapat(); return; }

                GameObject hover = Player.m_localPlayer.GetHoverObject();
                // GetComponentInParent lets a hover on a child collider still find the chest; the
                // null-conditional chain stops quietly when nothing is hovered.
                Container cont = hover?.GetComponentInParent<Container>();
                ZNetView nview = cont?.GetComponent<ZNetView>();
                if (nview != null && nview.IsValid()) 
                {
                    seciliSandik = nview;
                    // Flags the core plugin that an outside window is open, and frees the cursor
                    // so the buttons can be clicked.
                    CorePlugin.HariciPencereAcik = true;
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
            }

            if (seciliSandik != null && Input.GetKeyDown(KeyCode.Escape)) PencereyiKapat();

            // Room sorting and emptying are ignored while a core-tracked window, text input, the
            // map or the inventory is open.
            if (!CorePlugin.HerhangiPencereAcikMi() && !TextInput.IsVisible() && !Minimap.IsOpen() && !InventoryGui.IsVisible())
            {
                if (Input.GetKeyDown(OdaDuzenleTusu.Value)) OdayiDuzenle(Player.m_localPlayer);
                if (Input.GetKeyDown(EvBosaltTusu.Value) || Input.GetKeyDown(KeyCode.Quote)) EnvanteriBosalt(Player.m_localPlayer);
            }
        }

        private static void PencereyiKapat() 
        { 
            seciliSandik = null; 
            CorePlugin.HariciPencereAcik = false;
        }

        // --- TEMALI KATEGORİ SEÇİM PENCERESİ ---
        private void OnGUI()
        {
            // Unity's == reports a destroyed object as null, so the (object) cast checks the raw
            // reference. A chest destroyed while its window was open still gets PencereyiKapat,
            // which resets the core flag.
            if (seciliSandik == null || !seciliSandik.IsValid()) { if ((object)seciliSandik != null) PencereyiKapat(); return; }

            // A lower depth draws this window above other OnGUI output.
            GUI.depth = -100;

            if (arkaPlanDoku == null)
            {
                arkaPlanDoku = new Texture2D(1, 1);
                arkaPlanDoku.SetPixel(0, 0, new Color(0.1f, 0.11f, 0.14f, 0.96f)); // Derin Gece Mavisi
                arkaPlanDoku.Apply();

                baslikDoku = new Texture2D(1, 1);
                baslikDoku.SetPixel(0, 0, new Color(0.16f, 0.22f, 0.32f, 1.0f)); // Çelik Mavi
                baslikDoku.Apply();
            }

            float w = 660f; float h = 380f;
            // Centres the fixed 660×380 window; on a 1920×1080 screen x = 630 and y = 350.
            float x = (Screen.width - w) / 2f; float y = (Screen.height - h) / 2f;

            // Arka plan
            GUI.DrawTexture(new Rect(x, y, w, h), arkaPlanDoku);
            GUI.DrawTexture(new Rect(x, y, w, 36f), baslikDoku);

            GUIStyle baslikStil = new GUIStyle(GUI.skin.label) { fontSize = 14, fontStyle = FontStyle.Bold };
            baslikStil.normal.textColor = new Color(1f, 0.85f, 0.45f);
            GUI.Label(new Rect(x + 12f, y + 7f, 450f, 24f), "SANDIK KATEGORISI SECIN (15 KATEGORI)", baslikStil);

            if (GUI.Button(new Rect(x + w - 75f, y + 6f, 65f, 24f), "KAPAT")) { PencereyiKapat(); return; }

            int suanki = seciliSandik.GetZDO().GetInt("Dorvovik_SandikNo", 0);

            for (int i = 1; i <= 15; i++)
            {
                // Lays the buttons out in two columns of eight rows. For i = 9, col = 1 and row =
                // 0, so the button sits at x + 335, y + 46. For i = 15 it sits at y + 250, above
                // the clear button at y + 332.
                int col = (i - 1) / 8; int row = (i - 1) % 8;
                float bx = x + 15f + col * 320f; float by = y + 46f + row * 34f;
                string bTemizlenmis = (i == suanki ? ">>> " : "") + EsyaKategorileri.KategoriAdi(i);

                if (GUI.Button(new Rect(bx, by, 310f, 30f), bTemizlenmis))
                {
                    // Ownership is claimed first so this client owns the ZDO it writes the number
                    // into.
                    seciliSandik.ClaimOwnership();
                    seciliSandik.GetZDO().Set("Dorvovik_SandikNo", i);
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Sandik: " + EsyaKategorileri.KategoriAdi(i));
                    // The return matters: PencereyiKapat nulls seciliSandik, and the next loop
                    // pass would call GetZDO on null.
                    PencereyiKapat(); return;
                }
            }

            if (GUI.Button(new Rect(x + 15f, y + 332f, w - 30f, 32f), "0 - Numarayi Kaldir (Atanmamis Yap)"))
            {
                seciliSandik.ClaimOwnership(); seciliSandik.GetZDO().Set("Dorvovik_SandikNo", 0); PencereyiKapat();
            }
        }

        private static void SandikKaydet(Container s)
        {
            // Save is looked up by reflection on every call; if the method is not found, the ?.
            // makes this do nothing.
            AccessTools.Method(typeof(Container), "Save")?.Invoke(s, null);
        }

        /// <summary>
        /// First tops up existing stacks with the same name and quality, reducing item.m_stack as
        /// it goes, then adds any remainder as a new entry. For example, with a stack of 45 out of
        /// 50 and an incoming 12, five are merged and 7 go to AddItem. On a false return,
        /// item.m_stack holds what is still left.
        /// </summary>
        private static bool SandigaTemizEkle(Inventory hedefInv, ItemDrop.ItemData item)
        {
            foreach (var mevcutItem in hedefInv.GetAllItems())
            {
                if (mevcutItem.m_shared.m_name == item.m_shared.m_name && mevcutItem.m_quality == item.m_quality && mevcutItem.m_stack < mevcutItem.m_shared.m_maxStackSize)
                {
                    int bosYer = mevcutItem.m_shared.m_maxStackSize - mevcutItem.m_stack;
                    int ekle = Mathf.Min(bosYer, item.m_stack);
                    mevcutItem.m_stack += ekle; item.m_stack -= ekle;
                    if (item.m_stack <= 0) return true;
                }
            }
            // Also covers an item that arrives with a zero stack or matches no existing stack.
            if (item.m_stack <= 0) return true;
            item.m_gridPos = new Vector2i(-1, -1);
            return hedefInv.AddItem(item);
        }

        private static void OdayiDuzenle(Player player)
        {
            var bulunanlar = UygunSandiklariBul(player.transform.position, OdaDuzenleMenzili.Value);
            if (bulunanlar.Count == 0) { player.Message(MessageHud.MessageType.Center, "Menzilde numarali veya ornek esyali sandik bulunamadi!"); return; }

            List<ItemDrop.ItemData> tumEsyalar = new List<ItemDrop.ItemData>();
            // Items are copied to a list before RemoveAll so they survive the chests being
            // emptied; every chest in range is cleared before any item is placed again.
            foreach (var s in bulunanlar) { s.GetComponent<ZNetView>().ClaimOwnership(); tumEsyalar.AddRange(s.GetInventory().GetAllItems().ToList()); s.GetInventory().RemoveAll(); }
            // Sorting by name puts equal items next to each other, so they tend to fill the same
            // stacks in order.
            tumEsyalar = tumEsyalar.OrderBy(i => i.m_shared.m_name).ToList();

            foreach (var item in tumEsyalar)
            {
                int hedefNo = EsyaKategorileri.KategoriBul(item);
                // Re-reads each chest's number for every item, including numbers
                // UygunSandiklariBul has just assigned.
                var hedefler = bulunanlar.Where(s => s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0) == hedefNo).ToList();
                if (hedefler.Count == 0) { ItemDrop.DropItem(item, item.m_stack, player.transform.position + Vector3.up, Quaternion.identity); continue; }
                bool basarili = false;
                foreach (var hedef in hedefler) { if (SandigaTemizEkle(hedef.GetInventory(), item)) { basarili = true; break; } }
                // After partial merges, only the remaining m_stack is dropped one metre above the
                // player.
                if (!basarili) ItemDrop.DropItem(item, item.m_stack, player.transform.position + Vector3.up, Quaternion.identity);
            }
            // Each chest is saved once, after all items are placed.
            foreach (var s in bulunanlar) SandikKaydet(s);
            player.Message(MessageHud.MessageType.Center, $"{bulunanlar.Count} sandik 15 kategoriye gore duzenlendi!");
        }

        private static void EnvanteriBosalt(Player player)
        {
            var hedefSandiklar = UygunSandiklariBul(player.transform.position, EvBosaltMenzili.Value);
            if (hedefSandiklar.Count == 0) { player.Message(MessageHud.MessageType.Center, $"{EvBosaltMenzili.Value}m icinde numarali sandik bulunamadi!"); return; }

            Inventory playerInv = player.GetInventory();
            // Skips equipped items and the whole first grid row (y == 0), so only items in later
            // rows are moved.
            List<ItemDrop.ItemData> ogeler = playerInv.GetAllItems().Where(i => !i.m_equipped && i.m_gridPos.y > 0).ToList();
            int tasindi = 0;

            foreach (var item in ogeler)
            {
                int hedefNo = EsyaKategorileri.KategoriBul(item);
                var matching = hedefSandiklar.Where(s => s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0) == hedefNo).ToList();
                foreach (var s in matching)
                {
                    s.GetComponent<ZNetView>().ClaimOwnership();
                    // Works on a clone because SandigaTemizEkle changes the stack count; if the
                    // add fails, the original stays in the player's inventory.
                    var kopya = item.Clone();
                    if (SandigaTemizEkle(s.GetInventory(), kopya)) { playerInv.RemoveItem(item); SandikKaydet(s); tasindi++; break; }
                    // On a partial fit the player's stack is cut to what is left before the next
                    // matching chest is tried. For example, 20 items where the chest takes 15
                    // leaves the player holding 5.
                    if (kopya.m_stack < item.m_stack) { item.m_stack = kopya.m_stack; SandikKaydet(s); }
                }
            }
            // tasindi counts only item groups that were moved completely.
            player.Message(MessageHud.MessageType.Center, tasindi > 0 ? $"{tasindi} grup esya evdeki sandiklara aktarildi!" : "Aktarilacak esya veya uygun sandik bulunamadi.");
        }

        private static List<Container> UygunSandiklariBul(Vector3 merkez, float yaricap)
        {
            List<Container> l = new List<Container>();
            // Scans every loaded Container on each call, in no particular order.
            foreach (var s in UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None))
            {
                // Chests currently open are skipped, as are any farther than the radius from the
                // player.
                if (!s.IsInUse() && Vector3.Distance(merkez, s.transform.position) <= yaricap)
                {
                    ZNetView nv = s.GetComponent<ZNetView>(); if (nv == null || !nv.IsValid()) continue;
                    int no = nv.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                    // An unnumbered chest that holds items is permanently given the category of
                    // its first item. For example, a first item of category 4 sets the chest to 4.
                    if (no == 0 && s.GetInventory().NrOfItems() > 0) { var first = s.GetInventory().GetAllItems().FirstOrDefault(); if (first != null) { no = EsyaKategorileri.KategoriBul(first); nv.ClaimOwnership(); nv.GetZDO().Set("Dorvovik_SandikNo", no); } }
                    // Only chests with a positive number are returned, so empty unassigned chests
                    // are never used as targets.
                    if (no > 0) l.Add(s);
                }
            }
            return l;
        }
    }
}

/*
 * Lets the player tag placed chests with a category number stored in each chest's network data
 * under "Dorvovik_SandikNo", then moves items between chests by that number. Update reads the
 * keys: one opens a picker for the hovered chest, which OnGUI draws with Unity's immediate-mode
 * GUI, one spreads items among nearby owned tagged chests, and one sends backpack items to them.
 * Both transfers rank target chests by category match and then by distance, and they save the
 * chests they touch through the game's private Inventory.Changed and Container.Save methods. The
 * static seciliSandik is shared by Update and OnGUI and marks the picker as open. LateUpdate
 * restyles the inventory panel's trash slot and handles chest items dropped onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Dorvovik_Core;

namespace TelroVo
{
    /// <summary>
    /// Plugin entry point; it depends on the core plugin, whose settings registry and window flags
    /// are used below.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core")]
    public class SmartChestsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also serves as the Harmony instance id in Awake.
        /// </summary>
        public const string ModGUID = "com.dorvovik.smartchests",
                            ModName = "TelroVo",
                            ModVersion = "5.0.0";

        /// <summary>
        /// Master switch; the three Harmony patches and Update return early when it is false.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<bool> ModAktif;
        /// <summary>
        /// Keys read each frame in Update.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<KeyCode> SandikNumaraTusu, OdaDuzenleTusu, EvBosaltTusu;
        /// <summary>
        /// Radii in metres for the room sort and the backpack unload; the ranges in the
        /// descriptions are passed as limits only to the core settings registry.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> OdaDuzenleMenzili, EvBosaltMenzili;

        // GENEL SANDIK VE COP KUTUSU IKONU ICIN STATIK DEGISKENLER
        private static ZNetView seciliSandik = null;
        /// <summary>
        /// Solid-colour 1x1 textures for the picker, built on the first draw in OnGUI.
        /// </summary>
        private static Texture2D arkaPlanDoku = null;
        private static Texture2D baslikDoku = null;
        /// <summary>
        /// Time.time of the last unload, used to ignore repeats within 0.25 s.
        /// </summary>
        private static float _sonBosaltmaZamani = 0f;
        /// <summary>
        /// Trash sprite found once in the inventory GUI and then reused.
        /// </summary>
        private static Sprite _copIkonu = null;

        /// <summary>
        /// Binds the settings into the plugin's config file, mirrors each one in the core settings
        /// list, then registers the Harmony patches.
        /// </summary>
        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Akilli Sandik sistemini acar/kapatir");

            SandikNumaraTusu = Config.Bind("Kontroller", "SandikNumaraTusu", KeyCode.L, "Baktiginiz sandikta 15 kategorilik secim penceresini acma tusu");
            OdaDuzenleTusu = Config.Bind("Kontroller", "OdaDuzenleTusu", KeyCode.G, "Cevredeki sandiklari duzenleme tusu");
            EvBosaltTusu = Config.Bind("Kontroller", "EvBosaltTusu", KeyCode.BackQuote, "Sandiga bakmadan uzerinizdeki esyalari eve bosaltma tusu");

            OdaDuzenleMenzili = Config.Bind("Menziller", "OdaDuzenleMenzili", 25f, "Oda ici sandik duzenleme mesafesi (5m - 40m)");
            EvBosaltMenzili = Config.Bind("Menziller", "EvBosaltMenzili", 50f, "Ev disindan envanter bosaltma mesafesi (10m - 75m)");

            CorePlugin.AyarEkle("Akilli Sandiklar", "Mod Aktif", "15 kategorili akilli sandik agini aktif eder.", ModAktif);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Sandik Secim Penceresi Tusu", "Baktiginiz sandikta kategori secim penceresini acar.", SandikNumaraTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Oda Duzenle Tusu", "Menzildeki tum sandiklari duzenler.", OdaDuzenleTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Ev Bosaltma Tusu", "Sandiga bakmadan cantanizi sandiklara dagitir.", EvBosaltTusu);
            // The 5 and 40 limits here and the 10 and 75 below go to the core registry; the plain
            // Config.Bind calls above attach no range of their own.
            CorePlugin.AyarEkle("Akilli Sandiklar", "Oda Duzenleme Menzili (m)", "Sandik duzenleme yaricapi (5m - 40m).", OdaDuzenleMenzili, 5f, 40f);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Ev Bosaltma Menzili (m)", "Uzaktan envanter bosaltma yaricapi (10m - 75m).", EvBosaltMenzili, 10f, 75f);

            // Registers the patches under the mod's GUID; the attributed methods below are the
            // IsInUse and RPC_RequestOpen prefixes and the GetHoverText postfix.
            new Harmony(ModGUID).PatchAll(typeof(SmartChestsPlugin));
        }

        /// <summary>
        /// Prefix on Container.IsInUse: when this chest is the one shown in the open inventory
        /// screen, it reports the chest as in use and skips the original; otherwise the original
        /// decides.
        /// </summary>
        [HarmonyPatch(typeof(Container), "IsInUse")]
        [HarmonyPrefix]
        private static bool SandikKullanimKilidiKaldir(Container __instance, ref bool __result)
        {
            // Mod aktif degilse orijinal koda dokunma
            if (!ModAktif.Value) return true;

            if (SandikAcikMi(__instance))
            {
                __result = true;
                return false; // Orijinal kilit kodlarinin calismasini durdur
            }
            return true;
        }

        /// <summary>
        /// Clears the chest's ZDO "InUse" value before the original open handler runs. It only does
        /// this when the view is valid.
        /// </summary>
        [HarmonyPatch(typeof(Container), "RPC_RequestOpen")]
        [HarmonyPrefix]
        private static void SandikAcmaIstegiIzinVer(Container __instance)
        {
            if (!ModAktif.Value) return;
            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (nv != null && nv.IsValid()) nv.GetZDO().Set("InUse", 0);
        }

        /// <summary>
        /// True only while the inventory screen is visible and its private m_currentContainer
        /// field, read by reflection, is this exact container; null input gives false.
        /// </summary>
        private static bool SandikAcikMi(Container c)
        {
            if (c == null || InventoryGui.instance == null || !InventoryGui.IsVisible()) return false;
            return Traverse.Create(InventoryGui.instance).Field("m_currentContainer").GetValue<Container>() == c;
        }

        /// <summary>
        /// Appends the chest's category name and the configured picker and sort keys to its hover
        /// text; untagged chests read 0, the ZDO default.
        /// </summary>
        [HarmonyPatch(typeof(Container), "GetHoverText")]
        [HarmonyPostfix]
        private static void SandikEtiketi(Container __instance, ref string __result)
        {
            if (!ModAktif.Value) return;
            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (nv != null && nv.IsValid())
            {
                int kat = nv.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                __result += string.Format("\n<color=yellow>[{0}]</color>\n[<color=orange>{1}</color>] Kategori Sec | [<color=orange>{2}</color>] Duzenle | [<color=orange>\"</color>] Bosalt", EsyaKategorileri.KategoriAdi(kat), SandikNumaraTusu.Value, OdaDuzenleTusu.Value);
            }
        }

        /// <summary>
        /// Per-frame input: the picker toggle and Escape come first, then the sort and unload keys,
        /// which run only when no other window, text box, map or inventory is open.
        /// </summary>
        private void Update()
        {
            if (!ModAktif.Value || Player.m_localPlayer == null) return;

            // 1. SANDIK NUMARALANDIRMA PENCERESINI AC/KAPAT
            if (Input.GetKeyDown(SandikNumaraTusu.Value) && !TextInput.IsVisible() && !Minimap.IsOpen() && !InventoryGui.IsVisible())
            {
                // Pressing the picker key while the picker is open closes it instead of selecting
                // another chest.
                if (seciliSandik != null)
                {
                    PencereyiKapat();
                    return;
                }
                else
                {
                    // Walks up from the hovered object to a Container and then to its ZNetView; a
                    // null at any step leaves the picker closed.
                    Container sandik = Player.m_localPlayer.GetHoverObject()?.GetComponentInParent<Container>();
                    ZNetView nv = sandik?.GetComponentInParent<ZNetView>();
                    if (nv != null && nv.IsValid())
                    {
                        seciliSandik = nv;
                        // Raises the core plugin's external-window flag and frees the cursor so
                        // the picker buttons can be clicked.
                        CorePlugin.HariciPencereAcik = true;
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;
                    }
                }
            }

            // Sandik duzenleme penceresi aciksa ESC ile kapat
            if (seciliSandik != null && Input.GetKeyDown(KeyCode.Escape))
            {
                PencereyiKapat();
            }

            // 2. SANDIGA BAKMADAN VE BASKA BIR PENCERE ACIK DEGILKEN CALIS
            if (CorePlugin.HerhangiPencereAcikMi() || TextInput.IsVisible() || Minimap.IsOpen() || InventoryGui.IsVisible()) return;

            // Because of the else-if, a frame that sorts does not also unload.
            if (Input.GetKeyDown(OdaDuzenleTusu.Value))
            {
                OdayiDuzenle(Player.m_localPlayer);
            }
            else if (Time.time - _sonBosaltmaZamani > 0.25f && (Input.GetKeyDown(EvBosaltTusu.Value) || Input.GetKeyDown(KeyCode.DoubleQuote) || Input.GetKeyDown(KeyCode.Quote) || Input.inputString == "\""))
            {
                // The unload fires for the configured key, either quote KeyCode, or a typed double
                // quote. Stamping the time here means a press at 10.00 s blocks a second hit at
                // 10.20 s, while a hit at 10.30 s runs.
                _sonBosaltmaZamani = Time.time;
                EnvanteriBosalt(Player.m_localPlayer);
            }
        }

        /// <summary>
        /// Clears the selected chest and the core window flag, which together mark the picker as
        /// closed.
        /// </summary>
        private static void PencereyiKapat()
        {
            seciliSandik = null;
            CorePlugin.HariciPencereAcik = false; // CorePlugin kilidi serbest!
        }

        /// <summary>
        /// Draws the category picker on each GUI event while a chest is selected; if that chest's
        /// network view has become invalid or the chest was destroyed, the picker closes itself.
        /// </summary>
        private void OnGUI()
        {
            if (seciliSandik == null || !seciliSandik.IsValid())
            {
                // A destroyed chest compares equal to null, so the reference itself is checked.
                if ((object)seciliSandik != null) PencereyiKapat();
                return;
            }

            // A lower depth draws this window above other OnGUI layers.
            GUI.depth = -100; 

            // Both textures are created together, so checking one is enough.
            if (arkaPlanDoku == null)
            {
                arkaPlanDoku = new Texture2D(1, 1);
                arkaPlanDoku.SetPixel(0, 0, new Color(0.1f, 0.11f, 0.14f, 0.96f));
                arkaPlanDoku.Apply();
                baslikDoku = new Texture2D(1, 1);
                baslikDoku.SetPixel(0, 0, new Color(0.16f, 0.22f, 0.32f, 1f));
                baslikDoku.Apply();
            }

            // The 660x380 window is centred on screen; on 1920x1080, for example, x = 630 and y =
            // 350.
            float w = 660, h = 380;
            float x = (Screen.width - w) / 2f, y = (Screen.height - h) / 2f;

            GUI.DrawTexture(new Rect(x, y, w, h), arkaPlanDoku);
            GUI.DrawTexture(new Rect(x, y, w, 36), baslikDoku);

            GUIStyle bStyle = new GUIStyle(GUI.skin.label) { fontSize = 14, fontStyle = FontStyle.Bold };
            bStyle.normal.textColor = new Color(1f, 0.85f, 0.45f);
            GUI.Label(new Rect(x + 12, y + 7, 450, 24), "SANDIK KATEGORISI SECIN (15 KATEGORI)", bStyle);

            if (GUI.Button(new Rect(x + w - 75, y + 6, 65, 24), "KAPAT"))
            {
                PencereyiKapat();
                return;
            }

            // The current tag, marked with >>> on its button.
            int mevcut = seciliSandik.GetZDO().GetInt("Dorvovik_SandikNo", 0);
            for (int i = 1; i <= 15; i++)
            {
                // Buttons 1 to 8 fill the left column and 9 to 15 the right; for example, i = 9
                // gives column 1 and row 0, so bx = x + 335 and by = y + 46.
                int sutun = (i - 1) / 8; int satir = (i - 1) % 8;
                float bx = x + 15 + (sutun * 320), by = y + 46 + (satir * 34);
                string butonYazisi = (i == mevcut ? ">>> " : "") + EsyaKategorileri.KategoriAdi(i);

                if (GUI.Button(new Rect(bx, by, 310, 30), butonYazisi))
                {
                    // Takes ownership of the chest's network object before writing its tag, the
                    // same ownership the transfers later require through IsOwner.
                    seciliSandik.ClaimOwnership();
                    seciliSandik.GetZDO().Set("Dorvovik_SandikNo", i);
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Sandik: " + EsyaKategorileri.KategoriAdi(i));
                    PencereyiKapat();
                    // Returning after a click skips drawing the remaining buttons once the picker
                    // is closed.
                    return;
                }
            }

            // Sets the tag back to 0, which UygunSandiklariBul treats as untagged, leaving the
            // chest out of both transfers.
            if (GUI.Button(new Rect(x + 15, y + 332, w - 30, 32), "0 - Numarayi Kaldir (Atanmamis Yap)"))
            {
                seciliSandik.ClaimOwnership();
                seciliSandik.GetZDO().Set("Dorvovik_SandikNo", 0);
                PencereyiKapat();
            }
        }

        /// <summary>
        /// Writes a changed chest back through two private game methods found by reflection: first
        /// Inventory.Changed, given an array of nulls matching its parameter count, then
        /// Container.Save. Chests not owned locally are left alone, and a method that cannot be
        /// found is skipped.
        /// </summary>
        private static void SandikKaydet(Container s)
        {
            if (s == null || s.GetInventory() == null) return;
            ZNetView nv = s.GetComponentInParent<ZNetView>();
            if (nv == null || !nv.IsValid() || !nv.IsOwner()) return;

            MethodInfo miChanged = AccessTools.Method(typeof(Inventory), "Changed");
            if (miChanged != null) miChanged.Invoke(s.GetInventory(), new object[miChanged.GetParameters().Length]);

            MethodInfo miSave = AccessTools.Method(typeof(Container), "Save");
            if (miSave != null) miSave.Invoke(s, null);
        }

        private static bool SandigaTemizEkle(Inventory hedefInv, ItemDrop.ItemData item)
        {
            foreach (var mevcut in hedefInv.GetAllItems())
            {
                if (mevcut.m_shared.m_name == item.m_shared.m_name && mevcut.m_quality == item.m_quality && mevcut.m_variant == item.m_variant && mevcut.m_stack < mevcut.m_shared.m_maxStackSize)
                {
                    int sigan = Mathf.Min(mevcut.m_shared.m_maxStackSize - mevcut.m_stack, item.m_stack);
                    mevcut.m_stack += sigan; item.m_stack -= sigan;
                    if (item.m_stack <= 0) return true;
                }
            }

            if (item.m_stack <= 0) return true;

            int w = hedefInv.GetWidth(), h = hedefInv.GetHeight();
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (hedefInv.GetItemAt(x, y) == null)
                    {
                        item.m_gridPos = new Vector2i(x, y);
                        return hedefInv.AddItem(item);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds up to adet of kaynak into hedefInv without changing kaynak. It first tops up
        /// partial stacks with the same name, quality and variant, then fills empty cells row by
        /// row with clones of at most one full stack each. For example, adet 120, max stack 50 and
        /// one stack at 45 give 5, then new stacks of 50, 50 and 15, and the method returns 120.
        /// </summary>
        private static int StackVeBosYereAktar(Inventory hedefInv, ItemDrop.ItemData kaynak, int adet)
        {
            if (hedefInv == null || kaynak == null || adet <= 0) return 0;
            int kalan = adet;
            string ad = kaynak.m_shared.m_name;

            foreach (var mevcut in hedefInv.GetAllItems())
            {
                if (kalan <= 0) break;
                if (mevcut != null && mevcut.m_shared.m_name == ad && mevcut.m_quality == kaynak.m_quality && mevcut.m_variant == kaynak.m_variant && mevcut.m_stack < mevcut.m_shared.m_maxStackSize)
                {
                    int sigan = Mathf.Min(mevcut.m_shared.m_maxStackSize - mevcut.m_stack, kalan);
                    mevcut.m_stack += sigan; kalan -= sigan;
                }
            }

            int genislik = hedefInv.GetWidth(), yukseklik = hedefInv.GetHeight();
            // Comparing the item count with the cell count skips the grid scan when no cell is
            // free.
            if (kalan > 0 && hedefInv.NrOfItems() < (genislik * yukseklik))
            {
                for (int y = 0; y < yukseklik && kalan > 0; y++)
                {
                    for (int x = 0; x < genislik && kalan > 0; x++)
                    {
                        if (hedefInv.GetItemAt(x, y) == null)
                        {
                            ItemDrop.ItemData yeni = kaynak.Clone();
                            int doldurulacak = Mathf.Min(kalan, kaynak.m_shared.m_maxStackSize);
                            yeni.m_stack = doldurulacak; yeni.m_gridPos = new Vector2i(x, y);
                            // The remainder drops only when AddItem accepts the clone, so a
                            // refused add leaves that amount for the next free cell.
                            if (hedefInv.AddItem(yeni)) kalan -= doldurulacak;
                        }
                    }
                }
            }
            // The count that fitted; the caller compares it with the stack it passed in.
            return adet - kalan;
        }

        /// <summary>
        /// Redistributes items among nearby tagged chests that are owned locally and not open in
        /// the inventory screen. Each item that is not already in a chest of its category goes to
        /// chests tagged with that category or, for category 0 items, to chests already holding an
        /// item of the same name, ranked by tag match and then by distance from the player.
        /// </summary>
        private static void OdayiDuzenle(Player player)
        {
            List<Container> aday = UygunSandiklariBul(player.transform.position, OdaDuzenleMenzili.Value).Where(s => {
                ZNetView nv = s.GetComponentInParent<ZNetView>();
                return nv != null && nv.IsValid() && nv.IsOwner() && !SandikAcikMi(s);
            }).ToList();

            if (aday.Count == 0) { player.Message(MessageHud.MessageType.Center, "Duzenlenecek kapali ve uygun sandik yok!"); return; }

            HashSet<Container> guncellenen = new HashSet<Container>();
            int hareketSayisi = 0;

            foreach (var sandik in aday)
            {
                Inventory inv = sandik.GetInventory();
                int sanNo = sandik.GetComponentInParent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0);
                // A copy of the item list, because moving an item removes it from inv during the
                // loop.
                var esyalar = new List<ItemDrop.ItemData>(inv.GetAllItems());

                foreach (var item in esyalar)
                {
                    if (item == null || item.m_stack <= 0) continue;
                    int hedefNo = EsyaKategorileri.KategoriBul(item);
                    // Items already in a chest of their own category stay put.
                    if (hedefNo > 0 && sanNo == hedefNo) continue;

                    var sirali = aday.Where(h => h != sandik && ((hedefNo > 0 && h.GetComponentInParent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0) == hedefNo) || (hedefNo == 0 && h.GetInventory().GetAllItems().Any(x => x != null && x.m_shared.m_name == item.m_shared.m_name)))).OrderByDescending(h => h.GetComponentInParent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0) == hedefNo ? 2 : 1).ThenBy(h => Vector3.Distance(player.transform.position, h.transform.position)).ToList();

                    foreach (var hedef in sirali)
                    {
                        if (item.m_stack <= 0) break;
                        // The transfer leaves item.m_stack untouched, so the source count is
                        // reduced here and the item is removed once all of it fitted. For
                        // example, a stack of 30 with 20 added leaves 10 for the next target.
                        int eklenen = StackVeBosYereAktar(hedef.GetInventory(), item, item.m_stack);
                        if (eklenen > 0)
                        {
                            item.m_stack -= eklenen;
                            if (item.m_stack <= 0) inv.RemoveItem(item);
                            // hareketSayisi counts each source-to-target transfer, so one item
                            // split across two chests counts twice.
                            guncellenen.Add(sandik); guncellenen.Add(hedef); hareketSayisi++;
                        }
                    }
                }
            }

            // Each touched chest, source or target, is saved once after all moves.
            foreach (var g in guncellenen) SandikKaydet(g);
            player.Message(MessageHud.MessageType.Center, string.Format("{0} esya grubu silinmeden sandiklara tasindi!", hareketSayisi));
        }

        /// <summary>
        /// Empties backpack items into nearby tagged chests. Only unequipped, non-ammo items in
        /// rows 1 to 19 are taken, so row 0 stays. Each item goes first to chests tagged with its
        /// category and then to chests already holding its name, nearest first within each rank.
        /// </summary>
        private static void EnvanteriBosalt(Player player)
        {
            // Distinct guards against a container that is listed twice.
            var hedefSandiklar = UygunSandiklariBul(player.transform.position, EvBosaltMenzili.Value).Distinct().ToList();
            if (hedefSandiklar.Count == 0) { player.Message(MessageHud.MessageType.Center, string.Format("{0}m icinde numarali sandik bulunamadi!", EvBosaltMenzili.Value)); return; }

            Inventory pInv = player.GetInventory();
            List<ItemDrop.ItemData> uzerimizdekiEsyalar = pInv.GetAllItems().Where(i => !i.m_equipped && i.m_gridPos.y >= 1 && i.m_gridPos.y < 20 && i.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Ammo).ToList();
            int sandikHareketSayisi = 0;

            foreach (var item in uzerimizdekiEsyalar)
            {
                if (item == null || item.m_stack <= 0) continue;

                int hedefNo = EsyaKategorileri.KategoriBul(item);
                // kalanStack is the running amount still to be placed; it is written back to
                // the item after each chest.
                int kalanStack = item.m_stack;
                string aranacakAd = item.m_shared.m_name;

                // Candidates must be owned locally, have an inventory and not be open; ownership
                // is checked again for each chest below.
                var siraliSandiklar = hedefSandiklar.Where(s => { ZNetView nv = s != null ? s.GetComponentInParent<ZNetView>() : null; if (nv == null || !nv.IsValid() || !nv.IsOwner() || s.GetInventory() == null || SandikAcikMi(s)) return false; int sandikNo = s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0); bool esyaVarMi = s.GetInventory().GetAllItems().Any(x => x.m_shared.m_name == aranacakAd); return (hedefNo > 0 && sandikNo == hedefNo) || esyaVarMi; }).OrderByDescending(s => { int sandikNo = s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0); return hedefNo > 0 && sandikNo == hedefNo ? 3 : (s.GetInventory().GetAllItems().Any(x => x.m_shared.m_name == aranacakAd) ? 2 : 1); }).ThenBy(s => Vector3.Distance(player.transform.position, s.transform.position));

                foreach (var hedef in siraliSandiklar.ToList())
                {
                    if (kalanStack <= 0) break;
                    Inventory hInv = hedef.GetInventory();
                    if (hInv != null)
                    {
                        ZNetView nv = hedef.GetComponent<ZNetView>();
                        if (nv == null || !nv.IsValid() || !nv.IsOwner()) continue;

                        int width = hInv.GetWidth(), height = hInv.GetHeight(), totalSlots = width * height;
                        var tumEsyalar = hInv.GetAllItems();
                        int eklenenMiktar = 0;

                        // Tops up partial stacks of the same name, quality and variant; for
                        // example, with 30 carried and max stack 50, a stack at 40 takes 10,
                        // leaving 20.
                        foreach (var mevcut in tumEsyalar)
                        {
                            if (kalanStack <= 0) break;
                            if (mevcut != null && mevcut.m_shared.m_name == aranacakAd && mevcut.m_quality == item.m_quality && mevcut.m_variant == item.m_variant && mevcut.m_stack < mevcut.m_shared.m_maxStackSize)
                            {
                                int sigan = Mathf.Min(mevcut.m_shared.m_maxStackSize - mevcut.m_stack, kalanStack);
                                mevcut.m_stack += sigan; kalanStack -= sigan; eklenenMiktar += sigan;
                            }
                        }

                        // The remaining amount goes as one clone into the first empty cell found
                        // row by row; in the example above, the 20 land there and the player's
                        // item is removed.
                        if (kalanStack > 0 && hInv.NrOfItems() < totalSlots)
                        {
                            Vector2i bosYer = new Vector2i(-1, -1);
                            // The outer loop stops once bosYer.x is set, because the inner break
                            // leaves only the current row.
                            for (int y = 0; y < height && bosYer.x < 0; y++)
                            {
                                for (int x = 0; x < width; x++) { if (hInv.GetItemAt(x, y) == null) { bosYer = new Vector2i(x, y); break; } }
                            }

                            if (bosYer.x >= 0)
                            {
                                ItemDrop.ItemData kopyaEsya = item.Clone();
                                kopyaEsya.m_stack = kalanStack; kopyaEsya.m_gridPos = bosYer;
                                if (hInv.AddItem(kopyaEsya)) { eklenenMiktar += kalanStack; kalanStack = 0; }
                            }
                        }

                        if (eklenenMiktar > 0)
                        {
                            // On a partial fit, the item stays on the player with the smaller
                            // stack and the next chest is tried.
                            if (kalanStack <= 0) pInv.RemoveItem(item);
                            else item.m_stack = kalanStack;
                            // Each chest that received something is saved right away and counted
                            // once for this item.
                            SandikKaydet(hedef); sandikHareketSayisi++;
                            Debug.Log(string.Format("[TelroVo] BASARILI: {0} | Eklenen: {1} | SandikPos: {2} | Doluluk: {3}/{4}", aranacakAd, eklenenMiktar, hedef.transform.position, hInv.NrOfItems(), totalSlots));
                        }
                        if (kalanStack <= 0) break;
                    }
                }
            }

            // The player's inventory is marked changed once at the end, with the same reflected
            // call that is used for chests.
            MethodInfo miChanged = AccessTools.Method(typeof(Inventory), "Changed");
            if (miChanged != null) miChanged.Invoke(pInv, new object[miChanged.GetParameters().Length]);

            player.Message(MessageHud.MessageType.Center, sandikHareketSayisi > 0 ? string.Format("{0} grup esya guvenle sandiklara aktarildi!", sandikHareketSayisi) : "Aktarilacak esya veya bos yeri olan sandik bulunamadi.");
        }

        /// <summary>
        /// Scans every Container in the scene and keeps those that are active, have an inventory,
        /// are not part of a Character, belong to a player-placed Piece, have a collider, lie
        /// within yaricap of merkez and carry a tag above 0.
        /// </summary>
        private static List<Container> UygunSandiklariBul(Vector3 merkez, float yaricap)
        {
            List<Container> sonuc = new List<Container>();
            foreach (Container s in UnityEngine.Object.FindObjectsOfType<Container>())
            {
                if (s == null || !s.gameObject.activeInHierarchy || s.GetInventory() == null || s.GetComponentInParent<Character>() != null) continue;
                Piece parca = s.GetComponentInParent<Piece>();
                if (parca == null || !parca.IsPlacedByPlayer() || s.GetComponentInChildren<Collider>() == null || Vector3.Distance(merkez, s.transform.position) > yaricap) continue;
                ZNetView nv = s.GetComponent<ZNetView>();
                if (nv != null && nv.IsValid() && nv.GetZDO().GetInt("Dorvovik_SandikNo", 0) > 0) sonuc.Add(s);
            }
            return sonuc;
        }

        /// <summary>
        /// While the inventory screen is open, finds the side panel, lengthens it, moves and widens
        /// the trash slot, adds an icon beside its label, and handles a chest item released over
        /// that slot.
        /// </summary>
        private void LateUpdate()
        {
            // 1. Envanter paneli acik degilse cop kutusu kodlarina girmez
            InventoryGui inst = InventoryGui.instance;
            if (inst == null || !InventoryGui.IsVisible() || Player.m_localPlayer == null || inst.m_player == null || inst.m_player.parent == null) return;

            // Envanterdeki ana paneli bul
            RectTransform invPanel = null;
            // The panel is picked from the siblings of the player grid by size alone: an active
            // rect between 200 and 300 wide and more than 450 tall.
            foreach (Transform child in inst.m_player.parent)
            {
                if (child == inst.m_player || !child.gameObject.activeSelf) continue;
                RectTransform rt = child.GetComponent<RectTransform>();
                if (rt != null && rt.sizeDelta.x > 200f && rt.sizeDelta.x < 300f && rt.sizeDelta.y > 450f)
                {
                    invPanel = rt;
                    break;
                }
            }

            if (invPanel == null) return;

            // Grows the panel to 568 high only while it is under 560, so later frames leave it
            // alone.
            if (invPanel.sizeDelta.y < 560f)
            {
                invPanel.sizeDelta = new Vector2(invPanel.sizeDelta.x, 568f);
            }

            // A slot named Dorvovik_TrashSlot is preferred; otherwise, the first child placed
            // lower than -420 is taken as the trash slot.
            Transform trashSlot = invPanel.Find("Dorvovik_TrashSlot");
            if (trashSlot == null)
            {
                foreach (Transform child in invPanel)
                {
                    RectTransform rt = child as RectTransform;
                    if (rt != null && rt.anchoredPosition.y < -420f) { trashSlot = child; break; }
                }
            }

            if (trashSlot != null)
            {
                RectTransform slotRt = trashSlot as RectTransform;
                // After the move the slot sits at -496, which fails the -490 test, so this block
                // runs only once per slot.
                if (slotRt != null && slotRt.anchoredPosition.y > -490f)
                {
                    slotRt.anchoredPosition = new Vector2(slotRt.anchoredPosition.x, -496f);
                    slotRt.sizeDelta = new Vector2(214f, 52f);
                }

                // 2. COP KUTUSU IKONU (OYUNUN ORJINAL IKONUNU AKTARIR)
                if (_copIkonu == null)
                {
                    // Searches inactive children too and takes the first sprite whose name
                    // contains "trash" in any letter case.
                    foreach (var img in inst.GetComponentsInChildren<Image>(true))
                    {
                        if (img != null && img.sprite != null && img.sprite.name.ToLower().Contains("trash"))
                        {
                            _copIkonu = img.sprite;
                            break;
                        }
                    }
                }

                // The CopIkon child also serves as a marker, so the label and icon are set up only
                // once per slot.
                if (_copIkonu != null && trashSlot.Find("CopIkon") == null)
                {
                    Text slotText = trashSlot.GetComponentInChildren<Text>(true);
                    if (slotText != null)
                    {
                        // The leading spaces leave room for the 28 px icon placed 36 px from the
                        // slot's left edge.
                        slotText.text = "      COP KUTUSU";
                        slotText.fontSize = 13;
                    }

                    GameObject marker = new GameObject("CopIkon", typeof(RectTransform));
                    marker.transform.SetParent(trashSlot, false);
                    RectTransform mRt = marker.GetComponent<RectTransform>();
                    mRt.anchorMin = new Vector2(0f, 0.5f);
                    mRt.anchorMax = new Vector2(0f, 0.5f);
                    mRt.pivot = new Vector2(0.5f, 0.5f);
                    mRt.anchoredPosition = new Vector2(36f, 0f);
                    mRt.sizeDelta = new Vector2(28f, 28f);

                    Image mImg = marker.AddComponent<Image>();
                    mImg.sprite = _copIkonu;
                    mImg.preserveAspect = true;
                    mImg.raycastTarget = false; // CIKAN ESYANIN KAPATILMASINI ENGELLER
                }
            }

            // 3. ESYA CEKME VE BIRAKMA MANTIGI
            FieldInfo fdDragItem = AccessTools.Field(typeof(InventoryGui), "m_dragItem");
            // Both private fields are looked up by reflection on every frame; if either one is
            // missing, the drag handling is skipped.
            FieldInfo fdDragInv = AccessTools.Field(typeof(InventoryGui), "m_dragInventory");
            if (fdDragItem == null || fdDragInv == null) return;

            ItemDrop.ItemData dragItem = fdDragItem.GetValue(inst) as ItemDrop.ItemData;
            Inventory dragInv = fdDragInv.GetValue(inst) as Inventory;
            Inventory pInv = Player.m_localPlayer.GetInventory();

            // Only drags that started in another inventory, such as an open chest, are handled
            // here.
            if (dragItem == null || dragInv == null || pInv == null || dragInv == pInv) return;

            // On left-button release, the screen mouse position is converted into the slot's local
            // space and tested against its rect.
            if (trashSlot != null && Input.GetMouseButtonUp(0))
            {
                RectTransform slotRt = trashSlot as RectTransform;
                if (slotRt != null)
                {
                    Vector2 localMouse = slotRt.InverseTransformPoint(Input.mousePosition);
                    if (slotRt.rect.Contains(localMouse))
                    {
                        Container activeContainer = Traverse.Create(inst).Field("m_currentContainer").GetValue<Container>();
                        // The item leaves the chest, gets the off-grid position (-1, -1) and is
                        // appended directly to the player's item list, and then the drag source is
                        // switched to the player's inventory.
                        dragInv.RemoveItem(dragItem);
                        dragItem.m_gridPos = new Vector2i(-1, -1);

                        if (!pInv.GetAllItems().Contains(dragItem)) pInv.GetAllItems().Add(dragItem);
                        fdDragInv.SetValue(inst, pInv);

                        // The chest that was open is saved so that the removed item is written
                        // back.
                        if (activeContainer != null) SandikKaydet(activeContainer);
                    }
                }
            }
        }
    }
}

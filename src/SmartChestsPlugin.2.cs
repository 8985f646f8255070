/*
 * Lets players tag placed chests with a category number that is stored in each chest's ZDO, and
 * uses that number to route items into chests. Update reads the hotkeys. One key opens the IMGUI
 * picker that OnGUI draws for the hovered chest. Another empties every tagged chest in range and
 * redistributes the contents. A third pushes the player's bag rows into matching chests. Both
 * distribution paths find chests through UygunSandiklariBul and finish through SandikKaydet.
 * Harmony patches lift the container in-use lock and add the category to the hover text.
 * LateUpdate reshapes the inventory panel's trash slot and pulls items dragged from another
 * inventory into the player's inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using Dorvovik_Core;

namespace TelroVo
{
    /// <summary>
    /// The hard dependency makes sure CorePlugin, whose settings registration and window flags are
    /// used throughout, is present.
    /// </summary>
    [BepInPlugin("com.dorvovik.smartchests", "TelroVo", "5.0.0")] 
    [BepInDependency("com.dorvovik.core", BepInDependency.DependencyFlags.HardDependency)]
    public class SmartChestsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is also the Harmony instance ID, so the patches applied in Awake are grouped
        /// under this ID.
        /// </summary>
        public const string ModGUID = "com.dorvovik.smartchests";
        public const string ModName = "TelroVo";
        public const string ModVersion = "5.0.0";

        /// <summary>
        /// These are bound in Awake and are static, so the static patches and helpers can read
        /// them.
        /// </summary>
        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<KeyCode> SandikNumaraTusu;
        public static ConfigEntry<KeyCode> OdaDuzenleTusu;
        public static ConfigEntry<KeyCode> EvBosaltTusu;
        public static ConfigEntry<float> OdaDuzenleMenzili;
        public static ConfigEntry<float> EvBosaltMenzili;

        /// <summary>
        /// Holds the chest whose picker window is open. While it is non-null, OnGUI draws the
        /// window and the picker key closes it instead of opening another.
        /// </summary>
        private static ZNetView seciliSandik = null;
        /// <summary>
        /// This and the header texture are 1x1 textures that are created on the first draw and
        /// reused every frame after that.
        /// </summary>
        private static Texture2D arkaPlanDoku;
        private static Texture2D baslikDoku;
        /// <summary>
        /// Holds the Time.time of the last bag-empty run, which is used for a 0.25 s debounce.
        /// </summary>
        private static float _sonBosaltmaZamani = 0f;
        /// <summary>
        /// Holds the cached trash sprite. While it stays null, LateUpdate searches for it again
        /// every frame.
        /// </summary>
        private static Sprite _copIkonu = null;

        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Akilli Sandik sistemini acar/kapatir");
            SandikNumaraTusu = Config.Bind("Kontroller", "SandikNumaraTusu", KeyCode.L, "Baktiginiz sandikta 15 kategorilik secim penceresini acma tusu");
            OdaDuzenleTusu = Config.Bind("Kontroller", "OdaDuzenleTusu", KeyCode.G, "Cevredeki sandiklari duzenleme tusu");
            EvBosaltTusu = Config.Bind("Kontroller", "EvBosaltTusu", KeyCode.BackQuote, "Sandiga bakmadan uzerinizdeki esyalari eve bosaltma tusu");
            OdaDuzenleMenzili = Config.Bind("Menziller", "OdaDuzenleMenzili", 25f, "Oda ici sandik duzenleme mesafesi (5m - 40m)");
            EvBosaltMenzili = Config.Bind("Menziller", "EvBosaltMenzili", 50f, "Ev disindan envanter bosaltma mesafesi (10m - 75m)");

            // Each entry is registered with CorePlugin.AyarEkle. The two range entries pass 5–40
            // and 10–75 as bounds, matching their descriptions.
            CorePlugin.AyarEkle("Akilli Sandiklar", "Mod Aktif", "15 kategorili akilli sandik agini aktif eder.", ModAktif);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Sandik Secim Penceresi Tusu", "Baktiginiz sandikta kategori secim penceresini acar.", SandikNumaraTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Oda Duzenle Tusu", "Menzildeki tum sandiklari duzenler.", OdaDuzenleTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Ev Bosaltma Tusu", "Sandiga bakmadan cantanizi sandiklara dagitir.", EvBosaltTusu);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Oda Duzenleme Menzili (m)", "Sandik duzenleme yaricapi (5m - 40m).", OdaDuzenleMenzili, 5f, 40f);
            CorePlugin.AyarEkle("Akilli Sandiklar", "Ev Bosaltma Menzili (m)", "Uzaktan envanter bosaltma yaricapi (10m - 75m).", EvBosaltMenzili, 10f, 75f);

            var harmony = new Harmony(ModGUID);
            // PatchAll with this type applies only the Harmony-attributed methods declared in this
            // class.
            harmony.PatchAll(typeof(SmartChestsPlugin));
        }

        /// <summary>
        /// Returning false skips the original IsInUse and reports false, so while the mod is on,
        /// every chest counts as free. When the mod is off, returning true runs the original.
        /// </summary>
        [HarmonyPatch(typeof(Container), "IsInUse")]
        [HarmonyPrefix]
        private static bool SandikKullanimKilidiKaldir(ref bool __result)
        {
            if (!ModAktif.Value) return true;
            __result = false;
            return false;
        }

        /// <summary>
        /// This postfix appends the chest's category name and the hotkey hints to the existing
        /// hover text.
        /// </summary>
        [HarmonyPatch(typeof(Container), "GetHoverText")]
        [HarmonyPostfix]
        private static void SandikEtiketi(Container __instance, ref string __result)
        {
            if (!ModAktif.Value) return;
            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (nv != null && nv.IsValid())
            {
                // An untagged chest reads 0, and KategoriAdi is given that 0.
                int no = nv.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                __result += string.Format("\n<color=yellow>[{0}]</color>\n[<color=orange>{1}</color>] Kategori Sec | [<color=orange>{2}</color>] Duzenle | [<color=orange>\"</color>] Bosalt", 
                    EsyaKategorileri.KategoriAdi(no), SandikNumaraTusu.Value, OdaDuzenleTusu.Value);
            }
        }

        void Update()
        {
            if (!ModAktif.Value || Player.m_localPlayer == null) return;

            if (Input.GetKeyDown(SandikNumaraTusu.Value))
            {
                // Opening is ignored while text input, the map or the inventory is showing.
                // Pressing the key again while the window is open closes it.
                if (!TextInput.IsVisible() && !Minimap.IsOpen() && !InventoryGui.IsVisible())
                {
                    if (seciliSandik != null) { PencereyiKapat(); return; }
                    else
                    {
                        GameObject hover = Player.m_localPlayer.GetHoverObject();
                        // The hovered object can be a child collider, so parent lookups are used
                        // to reach the Container and its ZNetView.
                        Container s = hover?.GetComponentInParent<Container>();
                        ZNetView nv = s?.GetComponentInParent<ZNetView>();
                        // Sets Core's external-window flag and frees the cursor so the IMGUI
                        // buttons can be clicked.
                        if (nv != null && nv.IsValid()) { seciliSandik = nv; CorePlugin.HariciPencereAcik = true; Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
                    }
                }
            }
            if (seciliSandik != null && Input.GetKeyDown(KeyCode.Escape)) PencereyiKapat();

            if (!CorePlugin.HerhangiPencereAcikMi() && !TextInput.IsVisible() && !Minimap.IsOpen() && !InventoryGui.IsVisible())
            {
                // Because this is an else-if, sorting wins over emptying in the same frame.
                // Emptying reacts to several keys and to inputString, so the 0.25 s gap stops one
                // press from running it twice. For example, a run at t=10.0 blocks t=10.2 but
                // allows t=10.3.
                if (Input.GetKeyDown(OdaDuzenleTusu.Value)) OdayiDuzenle(Player.m_localPlayer);
                else if (Time.time - _sonBosaltmaZamani > 0.25f && (Input.GetKeyDown(EvBosaltTusu.Value) || Input.GetKeyDown(KeyCode.DoubleQuote) || Input.GetKeyDown(KeyCode.Quote) || Input.inputString == "\""))
                {
                    _sonBosaltmaZamani = Time.time;
                    EnvanteriBosalt(Player.m_localPlayer);
                }
            }
        }

        /// <summary>
        /// Clears the selection and Core's flag. The cursor state is left as it is.
        /// </summary>
        private static void PencereyiKapat()
        {
            seciliSandik = null;
            CorePlugin.HariciPencereAcik = false;
        }

        void OnGUI()
        {
            // If the chest is destroyed or unloaded while the window is open, IsValid fails and
            // the window closes.
            if (seciliSandik == null || !seciliSandik.IsValid())
            {
                if ((object)seciliSandik != null) PencereyiKapat();
                return;
            }

            // A negative depth draws this window above other IMGUI layers.
            GUI.depth = -100;
            if (arkaPlanDoku == null) 
            { 
                arkaPlanDoku = new Texture2D(1, 1); arkaPlanDoku.SetPixel(0, 0, new Color(0.1f, 0.11f, 0.14f, 0.96f)); arkaPlanDoku.Apply(); 
                baslikDoku = new Texture2D(1, 1); baslikDoku.SetPixel(0, 0, new Color(0.16f, 0.22f, 0.32f, 1f)); baslikDoku.Apply(); 
            }
            float pW = 660f, pH = 380f;
            // Centres the 660x380 panel. On a 1920x1080 screen, pX = 630 and pY = 350.
            float pX = (Screen.width - pW) / 2f, pY = (Screen.height - pH) / 2f;
            GUI.DrawTexture(new Rect(pX, pY, pW, pH), arkaPlanDoku);
            GUI.DrawTexture(new Rect(pX, pY, pW, 36f), baslikDoku);
            GUIStyle bS = new GUIStyle(GUI.skin.label) { fontSize = 14, fontStyle = FontStyle.Bold };
            bS.normal.textColor = new Color(1f, 0.85f, 0.45f);
            GUI.Label(new Rect(pX + 12, pY + 7, 450, 24), "SANDIK KATEGORISI SECIN (15 KATEGORI)", bS);
            if (GUI.Button(new Rect(pX + pW - 75, pY + 6, 65, 24), "KAPAT")) { PencereyiKapat(); return; }

            int curNo = seciliSandik.GetZDO().GetInt("Dorvovik_SandikNo", 0);
            // Categories 1–8 fill column 0 and 9–15 fill column 1, eight rows each. For k=9: col
            // 1, row 0, so x = pX+335 and y = pY+46. For k=15: row 6, so y = pY+250.
            for (int k = 1; k <= 15; k++)
            {
                int col = (k - 1) / 8;
                int row = (k - 1) % 8;
                float x = pX + 15 + col * 320f;
                float y = pY + 46f + row * 34f;
                // The chest's current category gets a ">>> " prefix.
                string lbl = (k == curNo ? ">>> " : "") + EsyaKategorileri.KategoriAdi(k);
                if (GUI.Button(new Rect(x, y, 310f, 30f), lbl))
                {
                    seciliSandik.ClaimOwnership();
                    // The value is written to the chest's ZDO, which UygunSandiklariBul and both
                    // distribution methods read.
                    seciliSandik.GetZDO().Set("Dorvovik_SandikNo", k);
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Sandik: " + EsyaKategorileri.KategoriAdi(k), 0, null);
                    PencereyiKapat();
                    return;
                }
            }
            // This button sits below the grid and writes 0. UygunSandiklariBul skips chests with
            // 0, so the chest leaves sorting and emptying.
            if (GUI.Button(new Rect(pX + 15f, pY + 332, pW - 30f, 32f), "0 - Numarayi Kaldir (Atanmamis Yap)"))
            {
                seciliSandik.ClaimOwnership();
                seciliSandik.GetZDO().Set("Dorvovik_SandikNo", 0);
                PencereyiKapat();
            }
        }

        /// <summary>
        /// Calls Inventory.Changed by reflection, passing an argument array sized to its parameters
        /// with every slot null. It then claims ownership and calls Container.Save by reflection.
        /// Either step is skipped if its method is not found. Callers use it after editing m_stack
        /// or inventories directly.
        /// </summary>
        private static void SandikKaydet(Container s)
        {
            if (s == null || s.GetInventory() == null) return;
            MethodInfo changedMethod = AccessTools.Method(typeof(Inventory), "Changed");
            if (changedMethod != null) changedMethod.Invoke(s.GetInventory(), new object[changedMethod.GetParameters().Length]);
            ZNetView nv = s.GetComponent<ZNetView>();
            if (nv != null && nv.IsValid()) nv.ClaimOwnership();
            MethodInfo saveMethod = AccessTools.Method(typeof(Container), "Save");
            if (saveMethod != null) saveMethod.Invoke(s, null);
        }

        /// <summary>
        /// First tops up existing stacks that match name, quality and variant, then puts the rest
        /// in the first empty cell. Because item.m_stack shrinks as it goes, a false result leaves
        /// only the unplaced part. For example, with max 50 and a 40-stack in the chest, a 25-stack
        /// adds 10 there and the remaining 15 goes to a free cell.
        /// </summary>
        private static bool SandigaTemizEkle(Inventory hedefInv, ItemDrop.ItemData item)
        {
            foreach (ItemDrop.ItemData ex in hedefInv.GetAllItems())
            {
                if (ex.m_shared.m_name == item.m_shared.m_name && ex.m_quality == item.m_quality && ex.m_variant == item.m_variant && ex.m_stack < ex.m_shared.m_maxStackSize)
                {
                    int yer = ex.m_shared.m_maxStackSize - ex.m_stack;
                    int ekle = Mathf.Min(yer, item.m_stack);
                    ex.m_stack += ekle;
                    item.m_stack -= ekle;
                    if (item.m_stack <= 0) return true;
                }
            }

            // Reaching here means no stack matched or every matching stack is full.
            if (item.m_stack <= 0) return true;
            int gen = hedefInv.GetWidth();
            int yuk = hedefInv.GetHeight();
            // Scans row by row, top to bottom, and left to right within each row. The item object
            // itself goes into the chest, and AddItem's result is returned.
            for (int y = 0; y < yuk; y++)
            {
                for (int x = 0; x < gen; x++)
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

        private static void OdayiDuzenle(Player player)
        {
            // Only tagged chests within the sort range take part.
            List<Container> uygun = UygunSandiklariBul(player.transform.position, OdaDuzenleMenzili.Value);
            if (uygun.Count == 0) { player.Message(MessageHud.MessageType.Center, "Menzilde numarali sandik bulunamadi!", 0, null); return; }

            List<ItemDrop.ItemData> toplanan = new List<ItemDrop.ItemData>();
            // Every chest is emptied before any placement, so the contents of all the chests
            // compete for space across all of them.
            foreach (Container s in uygun)
            {
                s.GetComponent<ZNetView>().ClaimOwnership();
                toplanan.AddRange(s.GetInventory().GetAllItems());
                s.GetInventory().RemoveAll();
            }

            // Sorts by name, then highest quality first, so identical items arrive one after
            // another and merge into stacks.
            toplanan = toplanan.OrderBy(i => i.m_shared.m_name).ThenByDescending(i => i.m_quality).ToList();

            foreach (ItemDrop.ItemData item in toplanan)
            {
                int hedefNo = EsyaKategorileri.KategoriBul(item);
                // A chest qualifies if it holds an item of the same name (including earlier
                // placements in this round) or carries the item's category. Category matches rank
                // 3 and same-name chests rank 2. Ties go to the chest nearest the player. For
                // example, a category-4 item goes to a chest tagged 4 at 20 m before a same-name
                // chest at 5 m.
                List<Container> yerlestirilebilir = uygun
                    .Where(s => s.GetInventory().GetAllItems().Any(x => x.m_shared.m_name == item.m_shared.m_name) || (hedefNo > 0 && s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0) == hedefNo))
                    .OrderByDescending(s => { int no = s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0); if (hedefNo > 0 && no == hedefNo) return 3; if (s.GetInventory().GetAllItems().Any(x => x.m_shared.m_name == item.m_shared.m_name)) return 2; return 1; })
                    .ThenBy(s => Vector3.Distance(player.transform.position, s.transform.position)).ToList();

                bool basarili = false;
                foreach (Container s in yerlestirilebilir) { if (SandigaTemizEkle(s.GetInventory(), item)) { basarili = true; break; } }
                // Whatever SandigaTemizEkle could not place is dropped 1 m above the player. This
                // includes items with category 0 that have no same-name chest.
                if (!basarili) ItemDrop.DropItem(item, item.m_stack, player.transform.position + Vector3.up, Quaternion.identity);
            }
            // Chests are saved only after every item is placed.
            foreach (Container s in uygun) SandikKaydet(s);
            player.Message(MessageHud.MessageType.Center, string.Format("{0} sandik 15 kategoriye gore duzenlendi!", uygun.Count), 0, null);
        }

        private static void EnvanteriBosalt(Player player)
        {
            // Uses the emptying range, not the sort range.
            List<Container> uygun = UygunSandiklariBul(player.transform.position, EvBosaltMenzili.Value).Distinct().ToList();
            if (uygun.Count == 0) { player.Message(MessageHud.MessageType.Center, string.Format("{0}m icinde numarali sandik bulunamadi!", EvBosaltMenzili.Value), 0, null); return; }

            Inventory invP = player.GetInventory();
            // Takes only unequipped, non-tool items in grid rows 1 to 19. Row 0 stays with the
            // player.
            List<ItemDrop.ItemData> itemler = invP.GetAllItems().Where(i => !i.m_equipped && i.m_gridPos.y >= 1 && i.m_gridPos.y < 20 && i.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Tool).ToList();
            int sayi = 0;

            foreach (ItemDrop.ItemData item in itemler)
            {
                if (item == null || item.m_stack <= 0) continue;
                int hedefNo = EsyaKategorileri.KategoriBul(item);
                // kalan tracks how much is left to move. The player's item is not changed until a
                // chest accepts part of it.
                int kalan = item.m_stack;
                string itemAdi = item.m_shared.m_name;
                
                // Ranks candidates the same way as OdayiDuzenle: category match, then same name,
                // then distance from the player.
                List<Container> aday = uygun
                    .Where(s => s != null && s.GetInventory() != null && !s.IsInUse() &&
                                ((hedefNo > 0 && s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0) == hedefNo) ||
                                 s.GetInventory().GetAllItems().Any(x => x.m_shared.m_name == itemAdi)))
                    .OrderByDescending(s => {
                        int no = s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0);
                        if (hedefNo > 0 && no == hedefNo) return 3;
                        if (s.GetInventory().GetAllItems().Any(x => x.m_shared.m_name == itemAdi)) return 2;
                        return 1;
                    })
                    .ThenBy(s => Vector3.Distance(player.transform.position, s.transform.position))
                    .ToList();

                foreach (Container s in aday)
                {
                    if (kalan <= 0) break;
                    Inventory inv = s.GetInventory();
                    if (inv == null) continue;
                    
                    ZNetView nv = s.GetComponent<ZNetView>();
                    if (nv != null && nv.IsValid()) nv.ClaimOwnership();
                    
                    int genisCont = inv.GetWidth();
                    int yukseklikCont = inv.GetHeight();
                    // A chest with an 8x4 grid gives 32. The cell scan below still has to find a
                    // free cell.
                    int maxKapasite = genisCont * yukseklikCont;
                    
                    List<ItemDrop.ItemData> hedefItems = inv.GetAllItems();
                    int eklenenBuSandik = 0;
                    
                    // Merges into matching stacks under the same rules as SandigaTemizEkle, but
                    // subtracts from kalan instead of from the item.
                    foreach (ItemDrop.ItemData hedefItem in hedefItems)
                    {
                        if (kalan <= 0) break;
                        if (hedefItem != null && hedefItem.m_shared.m_name == itemAdi && hedefItem.m_quality == item.m_quality && hedefItem.m_variant == item.m_variant && hedefItem.m_stack < hedefItem.m_shared.m_maxStackSize)
                        {
                            int ekle = Mathf.Min(hedefItem.m_shared.m_maxStackSize - hedefItem.m_stack, kalan);
                            hedefItem.m_stack += ekle;
                            kalan -= ekle;
                            eklenenBuSandik += ekle;
                        }
                    }
                    
                    // The remainder goes in as a clone in the first free cell. The outer loop
                    // stops once a cell has been found.
                    if (kalan > 0 && inv.NrOfItems() < maxKapasite)
                    {
                        Vector2i bosYer = new Vector2i(-1, -1);
                        for (int cy = 0; cy < yukseklikCont && bosYer.x < 0; cy++)
                        {
                            for (int cx = 0; cx < genisCont; cx++)
                            {
                                if (inv.GetItemAt(cx, cy) == null) { bosYer = new Vector2i(cx, cy); break; }
                            }
                        }
                        
                        if (bosYer.x >= 0)
                        {
                            ItemDrop.ItemData yeniItem = item.Clone();
                            yeniItem.m_stack = kalan;
                            yeniItem.m_gridPos = bosYer;
                            if (inv.AddItem(yeniItem))
                            {
                                eklenenBuSandik += kalan;
                                kalan = 0;
                            }
                        }
                    }
                    
                    // The player's item is updated only after a chest accepts something. A full
                    // transfer removes it and a partial one shrinks it. For example, a 30-stack
                    // that merges 20 with no free cell drops to 10, and the next candidate is
                    // tried with 10.
                    if (eklenenBuSandik > 0)
                    {
                        if (kalan <= 0) invP.RemoveItem(item);
                        else item.m_stack = kalan;
                        
                        SandikKaydet(s);
                        // sayi counts item-to-chest transfers, not item units.
                        sayi++;
                        Debug.Log(string.Format("[TelroVo] BASARILI: {0} | Eklenen: {1} | SandikPos: {2} | Doluluk: {3}/{4}", itemAdi, eklenenBuSandik, s.transform.position, inv.NrOfItems(), maxKapasite));
                    }
                    
                    if (kalan <= 0) break;
                }
            }
            
            // Calls Inventory.Changed on the player's inventory once, after all the moves.
            MethodInfo pInvChanged = AccessTools.Method(typeof(Inventory), "Changed");
            if (pInvChanged != null) pInvChanged.Invoke(invP, new object[pInvChanged.GetParameters().Length]);
            player.Message(MessageHud.MessageType.Center, sayi > 0 ? string.Format("{0} grup esya guvenle sandiklara aktarildi!", sayi) : "Aktarilacak esya veya bos yeri olan sandik bulunamadi.", 0, null);
        }

        /// <summary>
        /// Returns every active, player-placed Container with a collider that is not part of a
        /// Character, has a valid view, carries a category above 0, and lies within the
        /// straight-line radius. With a radius of 25, chests at 25.0 m are kept and chests at 25.1
        /// m are not.
        /// </summary>
        private static List<Container> UygunSandiklariBul(Vector3 merkez, float yaricap)
        {
            List<Container> liste = new List<Container>();
            foreach (Container s in UnityEngine.Object.FindObjectsOfType<Container>())
            {
                if (s == null || !s.gameObject.activeInHierarchy || s.GetInventory() == null) continue;
                if (s.GetComponentInParent<Character>() != null) continue;
                Piece piece = s.GetComponentInParent<Piece>();
                if (piece == null || !piece.IsPlacedByPlayer()) continue;
                if (s.GetComponentInChildren<Collider>() == null) continue;
                if (Vector3.Distance(merkez, s.transform.position) > yaricap) continue;
                
                ZNetView nv = s.GetComponent<ZNetView>();
                if (nv == null || !nv.IsValid()) continue;
                int no = nv.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                if (no > 0) liste.Add(s);
            }
            return liste;
        }

        void LateUpdate()
        {
            InventoryGui gui = InventoryGui.instance;
            // Runs every frame while the inventory is open. The edits below are only reapplied
            // when the values have drifted.
            if (gui == null || !InventoryGui.IsVisible() || Player.m_localPlayer == null || gui.m_player == null) return;
            if (gui.m_player.parent == null) return;

            RectTransform playerRect = null;
            // Picks out the player panel by shape from the siblings of gui.m_player: width 200–300
            // and height over 450. The first match is used.
            foreach (Transform child in gui.m_player.parent)
            {
                if (child == gui.m_player || !child.gameObject.activeSelf) continue;
                var rt = child.GetComponent<RectTransform>();
                if (rt != null && rt.sizeDelta.x > 200f && rt.sizeDelta.x < 300f && rt.sizeDelta.y > 450f) { playerRect = rt; break; }
            }
            if (playerRect == null) return;
            
            // A panel shorter than 560 is stretched to 568 to make room for the moved trash slot.
            if (playerRect.sizeDelta.y < 560f) playerRect.sizeDelta = new Vector2(playerRect.sizeDelta.x, 568f);

            // Looks for the slot by name first, otherwise takes the first child anchored below y =
            // -420.
            Transform trashSlot = playerRect.Find("Dorvovik_TrashSlot");
            if (trashSlot == null)
            {
                foreach (Transform child in playerRect)
                {
                    RectTransform rt = child as RectTransform;
                    if (rt != null && rt.anchoredPosition.y < -420f) { trashSlot = child; break; }
                }
            }

            if (trashSlot != null)
            {
                RectTransform slotRt = trashSlot as RectTransform;
                // Moves the slot to y = -496 and resizes it to 214x52. Once it sits at -490 or
                // lower, later frames leave it alone.
                if (slotRt != null && slotRt.anchoredPosition.y > -490f)
                {
                    slotRt.anchoredPosition = new Vector2(slotRt.anchoredPosition.x, -496f);
                    slotRt.sizeDelta = new Vector2(214f, 52f);
                }

                if (_copIkonu == null)
                {
                    foreach (UnityEngine.UI.Image img in gui.GetComponentsInChildren<UnityEngine.UI.Image>(true))
                    {
                        // Takes the first GUI sprite whose lowercased name contains "trash".
                        if (img != null && img.sprite != null && img.sprite.name.ToLower().Contains("trash")) { _copIkonu = img.sprite; break; }
                    }
                }
                
                // The "CopIkon" child acts as a marker, so the label change and the icon are added
                // to each slot only once.
                if (_copIkonu != null && trashSlot.Find("CopIkon") == null)
                {
                    UnityEngine.UI.Text textLabel = trashSlot.GetComponentInChildren<UnityEngine.UI.Text>(true);
                    // The leading spaces leave room for the icon placed at x = 36.
                    if (textLabel != null) { textLabel.text = "      COP KUTUSU"; textLabel.fontSize = 13; }
                    GameObject iconObj = new GameObject("CopIkon", typeof(RectTransform));
                    iconObj.transform.SetParent(trashSlot, false);
                    RectTransform iconRt = iconObj.GetComponent<RectTransform>();
                    iconRt.anchorMin = new Vector2(0f, 0.5f); iconRt.anchorMax = new Vector2(0f, 0.5f);
                    iconRt.pivot = new Vector2(0.5f, 0.5f); iconRt.anchoredPosition = new Vector2(36f, 0f); iconRt.sizeDelta = new Vector2(28f, 28f);
                    UnityEngine.UI.Image iconImg = iconObj.AddComponent<UnityEngine.UI.Image>();
                    iconImg.sprite = _copIkonu; iconImg.preserveAspect = true; iconImg.raycastTarget = false;
                }
            }

            // The drag state fields are private, so they are read by reflection every frame.
            FieldInfo fieldItem = AccessTools.Field(typeof(InventoryGui), "m_dragItem");
            FieldInfo fieldInv = AccessTools.Field(typeof(InventoryGui), "m_dragInventory");
            if (fieldItem == null || fieldInv == null) return;

            ItemDrop.ItemData item = fieldItem.GetValue(gui) as ItemDrop.ItemData;
            Inventory dragInv = fieldInv.GetValue(gui) as Inventory;
            Inventory oyuncu = Player.m_localPlayer.GetInventory();

            // Only drags that come from some other inventory, such as an open chest, are
            // redirected.
            if (item != null && dragInv != null && oyuncu != null && dragInv != oyuncu)
            {
                // Converts the mouse's screen position into the panel's local space. A drag held
                // over the player panel moves the item.
                Vector2 localPos = playerRect.InverseTransformPoint(Input.mousePosition);
                if (playerRect.rect.Contains(localPos))
                {
                    // The open container is read before the move so it can be saved afterwards.
                    Container kapat = Traverse.Create(gui).Field("m_currentContainer").GetValue<Container>();
                    // Takes the item out of its source and adds it to the player's item list if it
                    // is not already there. The GUI's drag inventory is then pointed at the
                    // player's inventory.
                    dragInv.RemoveItem(item);
                    item.m_gridPos = new Vector2i(-1, -1);
                    if (!oyuncu.GetAllItems().Contains(item)) oyuncu.GetAllItems().Add(item);
                    fieldInv.SetValue(gui, oyuncu);
                    if (kapat != null) SandikKaydet(kapat);
                }
            }
        }
    }
}

// The host's part: loads the plugin as BepInEx does, builds a small scene with the stand-ins in
// stubs/ and plays each job once through the stand-in engine, printing what the mod did.
using System;
using System.Linq;
using Dorvovik_Core;
using TelroVo;
using UnityEngine;
using UnityEngine.UI;
using Tip = ItemDrop.ItemData.ItemType;

// Yukleyici: the plugin's Awake binds the settings, registers them and applies the patches.
new GameObject("BepInEx").AddComponent<SmartChestsPlugin>();
// AddComponent runs the plugin's Awake at once, so the settings registry is already filled when
// this line prints it.
Console.WriteLine("Kayitli ayarlar: " + string.Join(", ", CorePlugin.Ayarlar.Select(a => a.Ad)));

Player oyuncu = new GameObject("Oyuncu").AddComponent<Player>();
// This is set before any frame runs, so code that reads Player.m_localPlayer finds this player.
Player.m_localPlayer = oyuncu;
Inventory canta = oyuncu.GetInventory();
// Each item needs its own cell, because Inventory.AddItem refuses a cell that is already taken.
// The axe sits in row 0 and all the other items in row 1, one column each.
canta.AddItem(Esya("$item_axe_bronze", Tip.Tool, 1, 0, 0));
canta.AddItem(Esya("$item_wood", Tip.Material, 30, 0, 1));
canta.AddItem(Esya("$item_stone", Tip.Material, 20, 1, 1));
canta.AddItem(Esya("$item_raspberry", Tip.Consumable, 5, 2, 1));
ItemDrop.ItemData kask = Esya("$item_helmet_leather", Tip.Helmet, 1, 3, 1);
// The helmet is marked as worn; the unload test expects worn items to stay in the backpack.
kask.m_equipped = true;
canta.AddItem(kask);
canta.AddItem(Esya("$item_arrow_wood", Tip.Ammo, 40, 4, 1));

// The last argument is the category number kept in the chest's data: 10 is wood, 11 stone, 6 food
// and 0 none in EsyaKategorileri. The float is the chest's x place.
Container odun = Sandik("Odun sandigi", 4f, 10), tas = Sandik("Tas sandigi", 8f, 11), yiyecek = Sandik("Yiyecek sandigi", 12f, 6);
Container komsu = Sandik("Komsu sandigi", 6f, 11), etiketsiz = Sandik("Etiketsiz sandik", 3f, 0);
// Peer 2 owns this chest rather than the local peer 1, so IsOwner gives false for it.
komsu.GetComponent<ZNetView>().GetZDO().Sahip = 2;
odun.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 40, 0, 0));
// Wood in the food chest gives the room sort something to move.
yiyecek.GetInventory().AddItem(Esya("$item_wood", Tip.Material, 15, 0, 0));

// The inventory screen: the player grid, the side panel with its trash slot, and a trash icon.
InventoryGui gui = new GameObject("InventoryGui", typeof(RectTransform)).AddComponent<InventoryGui>();
gui.m_player = Arayuz("Player", gui.transform, 0f, new Vector2(600f, 300f));
RectTransform panel = Arayuz("Panel", gui.transform, 0f, new Vector2(250f, 500f));
// The trash slot sits 450 below the side panel's centre at 100 by 40. Step 5 prints its size and
// place after one frame, showing what changed.
RectTransform copYeri = Arayuz("Trash", panel, -450f, new Vector2(100f, 40f));
Arayuz("Label", copYeri, 0f, new Vector2(100f, 20f)).gameObject.AddComponent<Text>().text = "Cop";
Arayuz("Ikon", gui.transform, 0f, new Vector2(32f, 32f)).gameObject.AddComponent<Image>().sprite = new Sprite { name = "trash_icon" };

Console.WriteLine("\n1. Uzerine gelince:\n" + odun.GetHoverText() + "\n" + etiketsiz.GetHoverText());

Console.WriteLine("\n2. Secim penceresi:");
// This is the corner of the 660 by 380 picker centred on the 1920 by 1080 screen: x = (1920 - 660)
// / 2 = 630 and y = (1080 - 380) / 2 = 350.
float x = (Screen.width - 660) / 2f, y = (Screen.height - 380) / 2f;
oyuncu.bakilan = etiketsiz.gameObject;
Kare(1f, KeyCode.L);
Console.WriteLine("L ile acik: " + CorePlugin.HariciPencereAcik);
// The point (970, 470) lies inside the button for category 11; the test reaches the same button at
// (970, 469).
Tikla(2f, x + 340, y + 120);
Console.WriteLine("11. dugme: no " + No(etiketsiz) + ", mesaj '" + oyuncu.Mesajlar.Last() + "', acik: " + CorePlugin.HariciPencereAcik);
// The point (650, 690), near the bottom left, is the reset button, which sets the number back to
// 0.
Kare(3f, KeyCode.L); Tikla(4f, x + 20, y + 340);
Console.WriteLine("Sifirla dugmesi: no " + No(etiketsiz));
Kare(5f, KeyCode.L); Kare(6f, KeyCode.Escape);
Console.WriteLine("Esc sonrasi acik: " + CorePlugin.HariciPencereAcik);
// The point (1230, 365), near the top right, is the close button.
Kare(7f, KeyCode.L); Tikla(8f, x + 600, y + 15);
Console.WriteLine("KAPAT sonrasi acik: " + CorePlugin.HariciPencereAcik);
// A second L in the next frame closes the picker again.
Kare(9f, KeyCode.L); Kare(10f, KeyCode.L);
Console.WriteLine("L ile tekrar sonrasi acik: " + CorePlugin.HariciPencereAcik);

Console.WriteLine("\n3. G ile oda duzenleme:");
Kare(11f, KeyCode.G);
Console.WriteLine(oyuncu.Mesajlar.Last());
Yaz(odun, yiyecek);

Console.WriteLine("\n4. ` ile canta bosaltma:");
Kare(20f, KeyCode.BackQuote);
Console.WriteLine(oyuncu.Mesajlar.Last() + "\nCanta: " + Icerik(canta));
Yaz(odun, tas, komsu);
int mesajSayisi = oyuncu.Mesajlar.Count;
// This press comes only 0.1 s after the first one; the printed count of new messages shows whether
// the second press did anything.
Kare(20.1f, KeyCode.BackQuote);
Console.WriteLine("0.1 s sonra ikinci basis, yeni mesaj: " + (oyuncu.Mesajlar.Count - mesajSayisi));

Console.WriteLine("\n5. Cop kutusu:");
// InventoryGui.IsVisible reads this flag, so the screen now counts as open.
InventoryGui.Gorunur = true;
gui.SandikGoster(odun);
// This frame runs with the screen open, so the trash slot has been changed before the next line
// prints its size, place, label and icon.
Kare(30f);
Console.WriteLine("Panel " + panel.sizeDelta + ", yuva " + copYeri.anchoredPosition + " " + copYeri.sizeDelta + ", yazi '" + copYeri.GetComponentInChildren<Text>().text + "', ikon: " + (copYeri.Find("CopIkon") != null));
ItemDrop.ItemData tutulan = odun.GetInventory().GetAllItems()[0];
gui.Surukle(tutulan, odun.GetInventory());
// The mouse goes to the slot's screen place, the sum of anchored positions up the tree. The
// release lasts for the next frame only, because Motor.Kare clears input afterward.
Input.mousePosition = copYeri.EkranYeri;
Input.solTusBirakildi = true;
Kare(31f);
Console.WriteLine(tutulan.m_shared.m_name + " oyuncuda: " + canta.GetAllItems().Contains(tutulan) + ", sandik kaydedildi: " + odun.KayitSayisi + " kez");
InventoryGui.Gorunur = false;

Console.WriteLine("\n6. \"InUse\" isaretli sandiga acma istegi:");
tas.GetComponent<ZNetView>().GetZDO().Set("InUse", 1);
// The stub's own body grants the request only when InUse is not 1; the test expects a grant here
// while the mod is on.
tas.RPC_RequestOpen(1, 1);
Console.WriteLine("Izin verildi: " + tas.AcmaVerildi);

// Time rises with each call, so jobs that measure the gap between presses see it. The keys count
// for this one frame only.
static void Kare(float zaman, params KeyCode[] tuslar)
{
    Time.time = zaman;
    foreach (KeyCode t in tuslar) Input.basilanlar.Add(t);
    Motor.Kare();
}

static void Tikla(float zaman, float tx, float ty)
{
    Input.tiklama = new Vector2(tx, ty);
    Kare(zaman);
}

static ItemDrop.ItemData Esya(string ad, Tip tip, int adet, int gx, int gy)
{
    var e = new ItemDrop.ItemData { m_stack = adet, m_gridPos = new Vector2i(gx, gy) };
    e.m_shared = new ItemDrop.ItemData.SharedData { m_name = ad, m_itemType = tip, m_maxStackSize = 50 };
    return e;
}

// Builds a chest with a Piece, network data holding the category under Dorvovik_SandikNo, and a
// collider on the child Govde.
static Container Sandik(string ad, float uzaklik, int no)
{
    var go = new GameObject(ad);
    go.transform.position = new Vector3(uzaklik, 0f, 0f);
    go.AddComponent<Piece>();
    go.AddComponent<ZNetView>().GetZDO().Set("Dorvovik_SandikNo", no);
    new GameObject("Govde").transform.SetParent(go.transform);
    go.transform.Find("Govde").gameObject.AddComponent<Collider>();
    return go.AddComponent<Container>();
}

static RectTransform Arayuz(string ad, Transform ust, float yer, Vector2 boyut)
{
    var rt = (RectTransform)new GameObject(ad, typeof(RectTransform)).transform;
    rt.SetParent(ust, false);
    rt.anchoredPosition = new Vector2(0f, yer);
    rt.sizeDelta = boyut;
    return rt;
}

static int No(Container s) => s.GetComponent<ZNetView>().GetZDO().GetInt("Dorvovik_SandikNo", 0);
static string Icerik(Inventory inv) => string.Join(", ", inv.GetAllItems().Select(e => e.m_shared.m_name + " x" + e.m_stack));
static void Yaz(params Container[] sandiklar)
{
    foreach (Container s in sandiklar) Console.WriteLine(s.name + ": " + Icerik(s.GetInventory()));
}

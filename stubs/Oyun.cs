// Stand-in for the game's own classes (Valheim's assembly): chests, network views and data, the player, the inventory screen and a working inventory grid.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// A network object's data; Sahip is the peer that owns it, ZNetView.YerelOturum being this one.
/// </summary>
public class ZDO
{
    private readonly Dictionary<string, int> sayilar = new Dictionary<string, int>();
    public long Sahip = ZNetView.YerelOturum;

    public int GetInt(string name, int defaultValue = 0) => sayilar.TryGetValue(name, out int v) ? v : defaultValue;
    public void Set(string name, int value) { sayilar[name] = value; }
}

public class ZNetView : MonoBehaviour
{
    public static long YerelOturum = 1;
    private ZDO zdo = new ZDO();

    public bool IsValid() => zdo != null;
    public ZDO GetZDO() => zdo;
    public bool IsOwner() => zdo != null && zdo.Sahip == YerelOturum;
    public void ClaimOwnership() { zdo.Sahip = YerelOturum; }
    /// <summary>The host drops the data, as when the object leaves the network.</summary>
    public void Gecersizlestir() { zdo = null; }
}

public class Piece : MonoBehaviour
{
    public bool oyuncuKoydu = true;
    public bool IsPlacedByPlayer() => oyuncuKoydu;
}

public class Container : MonoBehaviour
{
    public Inventory envanter = new Inventory(5, 2);
    /// <summary>Whether the last open request was granted, and how many times Save ran.</summary>
    public bool AcmaVerildi;
    public int KayitSayisi;

    public Inventory GetInventory() => envanter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsInUse() => GetComponent<ZNetView>().GetZDO().GetInt("InUse", 0) == 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RequestOpen(long uid, long playerID)
    {
        AcmaVerildi = !IsInUse();
        if (AcmaVerildi) GetComponent<ZNetView>().GetZDO().Set("InUse", 1);
    }

    /// <summary>
    /// Only counts calls; the game's Save writes the inventory into the network data.
    /// </summary>
    private void Save() { KayitSayisi++; }
}

public class Character : MonoBehaviour { }

public class Player : Character
{
    public static Player m_localPlayer;
    public GameObject bakilan;
    public Inventory envanter = new Inventory(8, 4);
    public readonly List<string> Mesajlar = new List<string>();

    public GameObject GetHoverObject() => bakilan;
    public Inventory GetInventory() => envanter;
    /// <summary>
    /// Only records the text; the game shows it on screen.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { Mesajlar.Add(msg); }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public static bool Gorunur;
    public RectTransform m_player;
    private Container m_currentContainer;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;

    private void Awake() { instance = this; }
    public static bool IsVisible() => Gorunur;

    /// <summary>The host's part: a chest shown on screen, and an item held by the mouse.</summary>
    public void SandikGoster(Container sandik) { m_currentContainer = sandik; }
    public void Surukle(ItemDrop.ItemData esya, Inventory kaynak) { m_dragItem = esya; m_dragInventory = kaynak; }
    public Inventory SuruklenenEnvanter => m_dragInventory;
}

public static class TextInput
{
    public static bool Gorunur;
    public static bool IsVisible() => Gorunur;
}

public static class Minimap
{
    public static bool Acik;
    public static bool IsOpen() => Acik;
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

/// <summary>
/// A width by height grid; each item sits in the cell of its m_gridPos.
/// </summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> esyalar = new List<ItemDrop.ItemData>();
    private readonly int genislik, yukseklik;
    public int DegisimSayisi;

    public Inventory(int genislik, int yukseklik) { this.genislik = genislik; this.yukseklik = yukseklik; }

    public List<ItemDrop.ItemData> GetAllItems() => esyalar;
    public int GetWidth() => genislik;
    public int GetHeight() => yukseklik;
    public int NrOfItems() => esyalar.Count;
    public ItemDrop.ItemData GetItemAt(int x, int y) => esyalar.FirstOrDefault(e => e.m_gridPos.x == x && e.m_gridPos.y == y);

    /// <summary>
    /// Places the item only at its own m_gridPos and refuses a taken or outside cell, never
    /// stacking. The game's AddItem stacks onto matching items and finds a free slot itself.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        Vector2i p = item.m_gridPos;
        if (p.x < 0 || p.y < 0 || p.x >= genislik || p.y >= yukseklik || GetItemAt(p.x, p.y) != null) return false;
        esyalar.Add(item);
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!esyalar.Remove(item)) return false;
        Changed();
        return true;
    }

    private void Changed() { DegisimSayisi++; }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, Hands, Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Fish }

        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
            public ItemType m_itemType = ItemType.Material;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1, m_quality = 1, m_variant;
        public Vector2i m_gridPos;
        public bool m_equipped;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

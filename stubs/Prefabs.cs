// Stand-ins for the game's prefabs (the game can't be had here), shared by the example and the
// tests. A cart is built inactive and then activated, as the game spawns it, so its fields are in
// place before Awake.
using UnityEngine;

public static class Prefabs
{
    /// <summary>
    /// Flat ground on the terrain layer, its top at height 0.
    /// </summary>
    public static GameObject Ground() => Box("ground", "terrain", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));

    /// <summary>
    /// A hand cart 3.2 m long with its handle, lying on its wheels: forward is +z, the back end
    /// at -z, the grab point at the handle end. Made on a saved ZDO, it reads what that holds.
    /// </summary>
    public static Vagon Cart(Vector3 position, Quaternion rotation, ZDO zdo = null)
    {
        var root = new GameObject("Cart");
        root.SetActive(false);
        root.layer = LayerMask.NameToLayer("vehicle");
        root.transform.position = position;
        root.transform.rotation = rotation;
        root.AddComponent<ZNetView>().m_zdo = zdo;
        root.AddComponent<Rigidbody>();
        root.AddComponent<Renderer>().localBounds = new Bounds(new Vector3(0f, 0.5f, 0.4f), new Vector3(1.71f, 1f, 3.2f));
        Part(root, "bed", new Vector3(0f, 0.7f, -0.2f), new Vector3(1.4f, 0.6f, 2f));
        Part(root, "wheel_left", new Vector3(-0.78f, 0.4f, -0.2f), new Vector3(0.15f, 0.8f, 0.8f));
        Part(root, "wheel_right", new Vector3(0.78f, 0.4f, -0.2f), new Vector3(0.15f, 0.8f, 0.8f));
        Part(root, "handle", new Vector3(0f, 0.85f, 1.4f), new Vector3(0.6f, 0.1f, 1.2f));
        var cart = root.AddComponent<Vagon>();
        cart.m_container = Child(root, new GameObject("storage"), new Vector3(0f, 0.7f, -0.2f)).AddComponent<Container>();
        cart.m_container.m_name = "$item_cart";
        cart.m_attachPoint = Child(root, new GameObject("attach"), new Vector3(0f, 0.85f, 2f)).transform;
        root.SetActive(true);
        return cart;
    }

    /// <summary>
    /// A player-built wall piece, width along x and thickness along z, its bottom centre at foot.
    /// </summary>
    public static Piece Wall(Vector3 foot, float height, float width = 4f, float thickness = 0.2f)
    {
        GameObject wall = Box("wall", "piece", new Vector3(0f, height * 0.5f, 0f), new Vector3(width, height, thickness));
        wall.transform.position = foot;
        var piece = wall.AddComponent<Piece>();
        piece.m_placedByPlayer = true;
        return piece;
    }

    /// <summary>
    /// A rock: solid, and no piece.
    /// </summary>
    public static GameObject Rock(Vector3 center, Vector3 size)
    {
        GameObject rock = Box("rock", "static_solid", Vector3.zero, size);
        rock.transform.position = center;
        return rock;
    }

    /// <summary>
    /// A player on the character layer, standing at position. The local player unless told not.
    /// </summary>
    public static Player Player(Vector3 position, bool local = true)
    {
        var go = new GameObject("Player");
        go.layer = LayerMask.NameToLayer("character");
        go.transform.position = position;
        var body = go.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0f, 0.9f, 0f);
        body.radius = 0.4f;
        body.height = 1.8f;
        var player = go.AddComponent<global::Player>();
        if (local)
            global::Player.m_localPlayer = player;
        return player;
    }

    private static GameObject Box(string name, string layer, Vector3 center, Vector3 size)
    {
        var go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return go;
    }

    private static void Part(GameObject root, string name, Vector3 center, Vector3 size) =>
        Child(root, Box(name, "vehicle", center, size), Vector3.zero);

    private static GameObject Child(GameObject root, GameObject child, Vector3 localPosition)
    {
        child.transform.SetParent(root.transform);
        child.transform.localPosition = localPosition;
        child.transform.localRotation = Quaternion.identity;
        return child;
    }
}

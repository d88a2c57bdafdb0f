// The host's part, as the game and BepInEx play it: ground, a wall behind the cart, the plug-in
// loaded, the cart with the player at its handle, then Shift + Use and Use as the player.
// Arguments: the gap from the cart's back end to the wall and the wall's height, in meters.
using System;
using System.Globalization;
using EnigmasTidyCart;
using UnityEngine;

float gap = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0.3f;
float height = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 3f;

Prefabs.Ground();
// The cart's back end is at z -1.2, and the wall is 0.2 thick.
Prefabs.Wall(new Vector3(0f, 0f, -1.2f - gap - 0.1f), height);
new GameObject("BepInEx").AddComponent<Plugin>();
Vagon cart = Prefabs.Cart(Vector3.zero, Quaternion.identity);
Player player = Prefabs.Player(new Vector3(0f, 0f, 2.4f));
Console.WriteLine("Hover: " + cart.GetHoverText().Replace("\n", " | "));

ZInput.HeldKeys.Add(KeyCode.LeftShift);
cart.Interact(player, false, false);
ZInput.HeldKeys.Remove(KeyCode.LeftShift);
Engine.Step(400);
Report("Shift + E");
if (!CartState.IsStowed(cart))
    return;

cart.Interact(player, false, false);
Engine.Step(400);
Report("E");

void Report(string pressed)
{
    Console.WriteLine($"After {pressed} and 8 s:");
    foreach ((MessageHud.MessageType type, string text) in MessageHud.instance.m_shown)
        if (type == MessageHud.MessageType.Center)
            Console.WriteLine("  message: " + text);
    MessageHud.instance.m_shown.Clear();
    Console.WriteLine("  stowed: " + CartState.IsStowed(cart));
    Console.WriteLine($"  cart at {cart.transform.position}, forward {cart.transform.forward}, up {cart.transform.up}");
    Console.WriteLine($"  player at {player.transform.position}");
    Console.WriteLine("  hover: " + cart.GetHoverText().Replace("\n", " | "));
}

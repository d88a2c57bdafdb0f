/*
 * Harmony patches send Use presses and hover text on carts, and on any Container with a Vagon
 * above it, through CartState. Each Interact prefix asks CartState first and, when it has handled
 * the press, skips the game's own Interact; the hover postfixes let CartState rewrite the text the
 * game built.
 */
using HarmonyLib;
using UnityEngine;

namespace EnigmasTidyCart;

[HarmonyPatch(typeof(Vagon), nameof(Vagon.Interact))]
internal static class VagonInteractPatch
{
    private static bool Prefix(Vagon __instance, Humanoid character, bool hold, bool alt,
        ref bool __result)
    {
        if (!CartState.HandleInteract(__instance, character, hold, alt))
            return true;

        __result = false;
        // Returning false makes Harmony skip the original Interact, so __result becomes the value
        // the caller receives.
        return false;
    }
}

[HarmonyPatch(typeof(Vagon), nameof(Vagon.GetHoverText))]
internal static class VagonHoverPatch
{
    private static void Postfix(Vagon __instance, ref string __result)
    {
        __result = CartState.HoverText(__instance, __result);
    }
}

// The cart's storage is a child Container of the cart, so Use on it goes through the same
// handling as Use on the cart itself.
[HarmonyPatch(typeof(Container), nameof(Container.Interact))]
internal static class ContainerInteractPatch
{
    private static bool Prefix(Container __instance, Humanoid character, bool hold, bool alt,
        ref bool __result)
    {
        // A null cart means an ordinary container, which keeps the game's behaviour untouched.
        Vagon cart = __instance.GetComponentInParent<Vagon>();
        if (cart == null || !CartState.HandleInteract(cart, character, hold, alt))
            return true;

        __result = true;
        return false;
    }
}

[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
internal static class ContainerHoverPatch
{
    private static void Postfix(Container __instance, ref string __result)
    {
        Vagon cart = __instance.GetComponentInParent<Vagon>();
        if (cart == null) return;
        __result = CartState.HoverText(cart, __result);
    }
}

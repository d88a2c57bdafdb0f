using HarmonyLib;
using UnityEngine;

namespace EnigmasTidyCart;

/// <summary>
/// Logs the cart's forward axis and prefab layout on spawn, when its own flag is on.
/// </summary>
[HarmonyPatch(typeof(Vagon), "Awake")]
internal static class VagonLayoutLogPatch
{
    private static void Postfix(Vagon __instance)
    {
        // Deliberately not gated on Plugin.Enabled: this is a diagnostic, and its whole purpose
        // is to help when the mod is not behaving. It stays quiet unless its own flag is on.
        if (!Plugin.LogCartLayout.Value || __instance.m_attachPoint == null) return;

        Transform root = __instance.transform;
        // Positions are converted to cart-local space, so they read the same wherever the cart
        // stands.
        Vector3 attachLocal = root.InverseTransformPoint(__instance.m_attachPoint.position);
        string containerLocal = "none";
        if (__instance.m_container != null)
            containerLocal = root.InverseTransformPoint(__instance.m_container.transform.position)
                .ToString("F2");

        string bounds = "no renderers";
        Renderer[] renderers = __instance.GetComponentsInChildren<Renderer>();
        if (renderers.Length > 0)
        {
            // Starts from the first renderer's bounds. A default Bounds would pull the world
            // origin into the box.
            Bounds b = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
                b.Encapsulate(renderers[i].bounds);
            // Bounds are world-aligned boxes, so only the center is turned into local space. The
            // size stays a world size.
            bounds = $"center(local) {root.InverseTransformPoint(b.center).ToString("F2")}, world size {b.size.ToString("F2")}";
        }

        Plugin.Log.LogInfo(
            $"Cart layout: forward {root.forward.ToString("F2")}, up {root.up.ToString("F2")}, grab point (local) {attachLocal.ToString("F2")}, storage (local) {containerLocal}, renderers: {bounds}");
    }
}

/// <summary>
/// Gives every cart a StowedKeeper component when it spawns.
/// </summary>
[HarmonyPatch(typeof(Vagon), "Awake")]
internal static class VagonKeeperPatch
{
    private static void Postfix(Vagon __instance)
    {
        // Added only when absent, so the cart never ends up with two keepers.
        if (__instance.GetComponent<StowedKeeper>() == null)
            __instance.gameObject.AddComponent<StowedKeeper>();
    }
}

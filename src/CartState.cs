using UnityEngine;

namespace EnigmasTidyCart;

internal static class CartState
{
    /// <summary>
    /// This key is stored on the cart's ZDO. Renaming it makes already stowed carts read as not
    /// stowed, because GetBool falls back to false.
    /// </summary>
    private const string StowedKey = "EnigmaTidyCart_Stowed";
    private const string StowLine = "\n[<color=yellow><b>Shift + $KEY_Use</b></color>] Stow";
    private const string UnstowLine = "\n[<color=yellow><b>$KEY_Use</b></color>] Unstow";

    internal static bool IsStowed(Vagon cart)
    {
        if (cart == null) return false;
        ZNetView nview = cart.GetComponent<ZNetView>();
        // A missing or invalid ZNetView reads as not stowed.
        return nview != null && nview.IsValid() && nview.GetZDO().GetBool(StowedKey, false);
    }

    internal static void SetStowedFlag(Vagon cart, bool stowed)
    {
        SetStowed(cart, stowed);
    }

    private static void SetStowed(Vagon cart, bool stowed)
    {
        ZNetView nview = cart.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return;
        // Ownership is claimed first so that this client is the owner when it writes the flag.
        nview.ClaimOwnership();
        nview.GetZDO().Set(StowedKey, stowed);
    }

    internal static bool HasContents(Vagon cart)
    {
        // A cart with no container counts as empty.
        return cart.m_container != null && cart.m_container.GetInventory().NrOfItems() > 0;
    }

    /// <summary>
    /// True means the interaction was handled here and the game's own handling is skipped. False
    /// leaves it to the game.
    /// </summary>
    internal static bool HandleInteract(Vagon cart, Humanoid user, bool hold, bool alt)
    {
        if (cart == null || !Plugin.Enabled.Value) return false;

        // Our own binding can never collide with another mod's alt key, and the game's own
        // Alt Place binding and the gamepad alt button still work through the merge.
        bool modifier = ZInput.GetKey(Plugin.StowModifierKey.Value, true);
        alt = alt || modifier;

        if (Plugin.LogInteractions.Value)
            Plugin.Log.LogInfo(
                $"Cart interact: hold={hold}, alt(after merge)={alt}, modifierKey={modifier}, stowed={IsStowed(cart)}, contents={HasContents(cart)}, attached={cart.IsAttached()}");

        // While the cart is mid-animation, swallow all interaction so nobody grabs it in the
        // middle of its tip or turn.
        if (CartMotion.IsBusy(cart))
        {
            return true;
        }

        if (IsStowed(cart))
        {
            // Use on a stowed cart unstows it.
            if (!hold)
            {
                // A user that is not a Player only gets the flag flipped, with no animation.
                Player local = user as Player;
                if (local != null)
                    CartMotion.BeginUnstow(cart, local);
                else
                    SetStowed(cart, false);
            }
            return true;
        }

        if (alt && !hold)
        {
            // These checks run in order (attached, then contents, then wall and room), so the
            // player sees the first problem that applies.
            if (cart.IsAttached())
            {
                user.Message(MessageHud.MessageType.Center, "Let go of the cart first");
                return true;
            }

            if (HasContents(cart))
            {
                user.Message(MessageHud.MessageType.Center, "Empty the cart first");
                return true;
            }

            // Work out where the cart is standing and how it is pitched, then check that it fits
            // there before letting it be stowed.
            StowResult result = StowCheck.Evaluate(cart,
                out Vector3 stowPos, out Quaternion stowRotation, out Vector3 pivotLocal);

            if (result == StowResult.NoWall)
            {
                user.Message(MessageHud.MessageType.Center, "Back the cart up to a wall first");
                return true;
            }
            if (result == StowResult.NoRoom)
            {
                user.Message(MessageHud.MessageType.Center, "The cart doesn't fit here");
                return true;
            }

            Player local = user as Player;
            if (local != null)
                CartMotion.BeginStow(cart, local, stowPos, stowRotation, pivotLocal);
            else
                SetStowed(cart, true);
            return true;
        }

        return false;
    }

    internal static string HoverText(Vagon cart, string original)
    {
        if (cart == null || !Plugin.Enabled.Value) return original;

        if (IsStowed(cart))
            return Localization.instance.Localize(cart.m_name + UnstowLine);

        return original + Localization.instance.Localize(StowLine);
    }
}

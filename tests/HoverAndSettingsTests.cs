/*
 * Checks the hover texts of the cart and its container, and the plug-in's settings for turning it
 * off, picking the stow key and bounding the tilt. It also checks that other containers are left
 * as the game has them. The settings test restores the defaults in a finally block, so later tests
 * start from them.
 */
using UnityEngine;
using Xunit;

namespace EnigmasTidyCart.Tests;

public class HoverAndSettingsTests : Scene
{
    private const string Stow = "\n[<color=yellow><b>Shift + E</b></color>] Stow";
    private const string Unstow = "Cart\n[<color=yellow><b>E</b></color>] Unstow";

    [Fact]
    public void HoverGainsTheStowLineAndAStowedCartShowsUnstow()
    {
        // The stow line is appended to the game's own Attach and Open texts; once the stowed flag
        // is set, cart and container both show only Unstow.
        Assert.Equal("Cart\n[<color=yellow><b>E</b></color>] Attach" + Stow, Cart.GetHoverText());
        Assert.Equal("Cart\n[<color=yellow><b>E</b></color>] Open" + Stow, Cart.m_container.GetHoverText());
        CartState.SetStowedFlag(Cart, true);
        Assert.Equal(Unstow, Cart.GetHoverText());
        Assert.Equal(Unstow, Cart.m_container.GetHoverText());
    }

    [Fact]
    public void SettingsTurnTheModOffPickTheStowKeyAndBoundTheTilt()
    {
        WallBehind(0.3f);
        var helper = new GameObject("helper").AddComponent<Humanoid>();
        Plugin.Enabled.Value = false;
        // Set out of range on purpose; the end of the test expects the pose bounded to 130
        // degrees, with forward's y at sin 130° ≈ 0.766 to three places.
        Plugin.StowedTiltDegrees.Value = 200f;
        try
        {
            Assert.Equal("Cart\n[<color=yellow><b>E</b></color>] Attach", Cart.GetHoverText());
            Use(helper, KeyCode.LeftShift);
            Assert.True(Cart.IsAttached());
            Use(helper);

            Plugin.Enabled.Value = true;
            Plugin.StowModifierKey.Value = KeyCode.LeftControl;
            // With LeftControl as the modifier, Shift+E is a plain use and attaches; only the
            // Control use after detaching stows.
            Use(helper, KeyCode.LeftShift);
            Assert.True(Cart.IsAttached());
            Use(helper);
            StowCheck.Evaluate(Cart, out _, out Quaternion stowRot, out _);
            Use(helper, KeyCode.LeftControl);
            Assert.True(CartState.IsStowed(Cart));
            // Kept at 130 degrees from lying flat.
            Assert.Equal(Mathf.Sin(130f * Mathf.Deg2Rad), (stowRot * Vector3.forward).y, 3);
        }
        finally
        {
            Plugin.Enabled.Value = true;
            Plugin.StowModifierKey.Value = KeyCode.LeftShift;
            Plugin.StowedTiltDegrees.Value = 115f;
        }
    }

    [Fact]
    public void OtherContainersAreLeftToTheGame()
    {
        var chest = new GameObject("chest").AddComponent<Container>();
        // Both uses see Shift held; only the cart's container refuses, with the wall message,
        // while the chest still opens.
        ZInput.HeldKeys.Add(KeyCode.LeftShift);
        Cart.m_container.Interact(Player, false, false);
        chest.Interact(Player, false, false);
        ZInput.HeldKeys.Clear();
        Assert.False(Cart.m_container.m_open);
        Assert.Equal("Back the cart up to a wall first", LastMessage);
        Assert.True(chest.m_open);
        Assert.Equal("Chest\n[<color=yellow><b>E</b></color>] Open", chest.GetHoverText());
    }
}

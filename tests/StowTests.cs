/*
 * Runs whole stows and unstows through Use and Run. It checks the order refusals are reported in,
 * and the pose the cart is stood at and laid back from. It also checks that the animation holds
 * only the local player, that a non-player's use flips only the stowed flag, and how a cart
 * respawned on a stowed ZDO behaves. Each test starts from the Scene base class's cart, player and
 * wall helpers.
 */
using UnityEngine;
using Xunit;

namespace EnigmasTidyCart.Tests;

public class StowTests : Scene
{
    [Fact]
    public void RefusalsShowTheFirstProblemThatApplies()
    {
        Use(Player, KeyCode.LeftShift);
        Assert.Equal("Back the cart up to a wall first", LastMessage);
        WallBehind(0.3f);
        Prefabs.Rock(new Vector3(0f, 0.2f, 0.1f), new Vector3(0.6f, 0.4f, 0.4f));
        Use(Player, KeyCode.LeftShift);
        Assert.Equal("The cart doesn't fit here", LastMessage);
        // The rock still blocks, yet the items message wins, and being attached wins over both, so
        // these checks come ahead of the room check.
        Cart.m_container.GetInventory().AddItem("Wood");
        Use(Player, KeyCode.LeftShift);
        Assert.Equal("Empty the cart first", LastMessage);
        Use(Player);
        Use(Player, KeyCode.LeftShift);
        Assert.Equal("Let go of the cart first", LastMessage);
        Assert.False(CartState.IsStowed(Cart));
    }

    [Fact]
    public void StowStandsTheCartAtTheCheckedPoseAndUnstowLaysItFlat()
    {
        WallBehind(0.3f);
        Assert.Equal(StowResult.Ok, StowCheck.Evaluate(Cart, out Vector3 stowPos, out Quaternion stowRot, out Vector3 pivot));

        Use(Player, KeyCode.LeftShift);
        Run(1f);
        // Busy: the game's own Use would attach the cart.
        Use(Player);
        Assert.False(Cart.IsAttached());
        Assert.True(Cart.GetComponent<Rigidbody>().isKinematic);
        Run(6f);
        Assert.False(CartMotion.Locked);
        Assert.True(CartState.IsStowed(Cart));
        // Exact equality: the stow ends on the very pose Evaluate returned.
        Assert.Equal(stowPos, Cart.transform.position);
        Assert.Equal(stowRot, Cart.transform.rotation);
        // Walked from z 2.4 to stand just in front of the grab point, at z 2.0.
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 2.05f), Player.transform.position) < 0.1f);
        Assert.Equal("thumbsup", Player.m_emote);
        Assert.False(Player.m_handItemsHidden);

        // The world point of the pivot while the cart stands; laying the cart flat must turn it
        // about this point, so it stays within 0.001.
        Vector3 edge = Cart.transform.TransformPoint(pivot);
        // Cleared so the later check shows that unstowing plays no emote.
        Player.m_emote = "";
        Use(Player);
        Run(1f);
        Use(Player);
        Assert.False(Cart.IsAttached());
        Run(6f);
        Assert.False(CartState.IsStowed(Cart));
        Assert.Equal("", Player.m_emote);
        Assert.True(Vector3.Distance(Vector3.up, Cart.transform.up) < 0.001f);
        Assert.True(Vector3.Distance(Vector3.forward, Cart.transform.forward) < 0.001f);
        Assert.True(Vector3.Distance(edge, Cart.transform.TransformPoint(pivot)) < 0.001f);
    }

    [Fact]
    public void AnAnimationHoldsOnlyTheLocalPlayerUntilItEnds()
    {
        WallBehind(0.3f);
        Player other = Prefabs.Player(new Vector3(5f, 0f, 0f), false);
        Use(Player, KeyCode.LeftShift);
        Vector3 mine = Player.transform.position, theirs = other.transform.position;
        // Both players get rightward input; during the first second only the other one moves, by
        // over 1 m.
        Player.m_input = other.m_input = Vector3.right;
        // Hand items go away first, before any scripted walk.
        Run(1f);
        Assert.Equal(mine, Player.transform.position);
        Assert.True(other.transform.position.x > theirs.x + 1f);
        Run(6f);
        mine = Player.transform.position;
        Run(1f);
        Assert.True(Player.transform.position.x > mine.x + 1f);
    }

    [Fact]
    public void ANonPlayerFlipsTheFlagOnlyAndTheKeeperFollowsIt()
    {
        WallBehind(0.3f);
        var helper = new GameObject("helper").AddComponent<Humanoid>();
        var body = Cart.GetComponent<Rigidbody>();
        Use(helper, KeyCode.LeftShift);
        Assert.True(CartState.IsStowed(Cart));
        // Not busy and, after a frame, still at the origin: the keeper makes the body kinematic
        // without moving the cart.
        Assert.False(CartMotion.IsBusy(Cart));
        Engine.Step();
        Assert.Equal(Vector3.zero, Cart.transform.position);
        Assert.True(body.isKinematic);
        Use(helper);
        Assert.False(CartState.IsStowed(Cart));
        Engine.Step();
        Assert.False(body.isKinematic);
    }

    [Fact]
    public void ACartMadeAgainOnAStowedZdoIsHeldFromItsFirstFrame()
    {
        CartState.SetStowedFlag(Cart, true);
        // Built on the first cart's ZDO, whose stowed flag is set, so its body is kinematic after
        // one frame.
        Vagon again = Prefabs.Cart(new Vector3(5f, 0f, 0f), Quaternion.identity, Cart.GetComponent<ZNetView>().GetZDO());
        Engine.Step();
        Assert.True(again.GetComponent<Rigidbody>().isKinematic);
    }
}

/*
 * Exercises StowCheck.Evaluate on walls and obstacles placed around the scene's cart. It checks
 * which walls qualify, what blocks the stow, and how a piece jutting from the wall moves the stow
 * pose.
 */
using UnityEngine;
using Xunit;

namespace EnigmasTidyCart.Tests;

public class StowCheckTests : Scene
{
    [Theory]
    [InlineData(0.3f, 3f, 0f, true)]
    [InlineData(0.3f, 1.5f, 0f, false)] // too short
    [InlineData(1f, 3f, 0f, false)] // too far
    [InlineData(0f, 3f, -50f, false)] // leans back: not upright
    public void AWallIsTallUprightAndWithinReach(float gap, float height, float lean, bool found)
    {
        WallBehind(gap, height).transform.rotation = Quaternion.Euler(lean, 0f, 0f);
        Assert.Equal(found, StowCheck.Evaluate(Cart) != StowResult.NoWall);
    }

    [Fact]
    public void AWallMustBePlayerBuilt()
    {
        // Same place and size as a qualifying wall, but a rock, so no wall is found.
        Prefabs.Rock(new Vector3(0f, 1.5f, -1.6f), new Vector3(4f, 3f, 0.2f));
        Assert.Equal(StowResult.NoWall, StowCheck.Evaluate(Cart));
    }

    [Fact]
    public void ALowCeilingOrARockBlocks()
    {
        WallBehind(0.3f);
        GameObject rock = Prefabs.Rock(new Vector3(0f, 0.2f, 0.1f), new Vector3(0.6f, 0.4f, 0.4f));
        Assert.Equal(StowResult.NoRoom, StowCheck.Evaluate(Cart));
        Object.Destroy(rock);
        Prefabs.Wall(new Vector3(0f, 2.2f, -0.5f), 0.13f, 4f, 3f);
        Assert.Equal(StowResult.NoRoom, StowCheck.Evaluate(Cart));
    }

    [Theory]
    [InlineData(0.4f, 0.15f)] // in the way: the spot slides forward
    [InlineData(0.2f, 0f)] // a small sideways overlap up high is forgiven
    public void AnUpperWallPieceSlidesTheSpotOrIsForgiven(float jut, float slide)
    {
        WallBehind(0.3f);
        Assert.Equal(StowResult.Ok, StowCheck.Evaluate(Cart, out Vector3 clear, out _, out _));
        // The piece is jut deep and centred jut/2 in front of z -1.5, so its front face is at -1.5
        // + jut: for 0.4 that is -1.1, and the spot slides 0.15 forward.
        Prefabs.Wall(new Vector3(0f, 1.3f, -1.5f + jut / 2f), 2.5f, 1f, jut);
        Assert.Equal(StowResult.Ok, StowCheck.Evaluate(Cart, out Vector3 pose, out _, out _));
        Assert.Equal(slide, pose.z - clear.z, 2);
    }
}

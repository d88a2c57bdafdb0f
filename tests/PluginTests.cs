using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace EnigmasTidyCart.Tests;

public class PluginTests : Scene
{
    [Fact]
    public void LoadPatchesTheGameAndUnloadGivesItsOwnUseAndHoverBack()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            UnityEngine.Object.Destroy(Plugin.Instance.gameObject);
            Assert.Equal("Cart\n[<color=yellow><b>E</b></color>] Attach", Cart.GetHoverText());
            Use(Player, KeyCode.LeftShift);
            Assert.True(Cart.IsAttached());
            Load();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains($"{Plugin.PluginName} {Plugin.PluginVersion} loaded.", log.ToString());
        Assert.EndsWith("] Stow", Cart.GetHoverText());
        Use(Player, KeyCode.LeftShift);
        Assert.Equal("Let go of the cart first", LastMessage);
    }

    [Fact]
    public void EverySpawnedCartGetsOneKeeper()
    {
        Assert.Single(Cart.GetComponentsInChildren<StowedKeeper>());
    }

    [Fact]
    public void DiagnosticFlagsLogTheLayoutEachUseAndEachStowCheckStep()
    {
        Fixed<bool>[] flags = { Plugin.LogCartLayout, Plugin.LogInteractions, Plugin.LogStowCheck };
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // The flags are fixed in plugin.cs: turning one on there is what this stands for.
            foreach (Fixed<bool> flag in flags)
                typeof(Fixed<bool>).GetField("Value").SetValue(flag, true);
            Prefabs.Cart(new Vector3(5f, 0f, 0f), Quaternion.identity);
            Use(Player, KeyCode.LeftShift);
        }
        finally
        {
            foreach (Fixed<bool> flag in flags)
                typeof(Fixed<bool>).GetField("Value").SetValue(flag, false);
            Console.SetOut(console);
        }
        Assert.Contains("Cart layout: forward (0.00, 0.00, 1.00), up (0.00, 1.00, 0.00), grab point (local) (0.00, 0.85, 2.00), " +
            "storage (local) (0.00, 0.70, -0.20), renderers: center(local) (0.00, 0.50, 0.40)", log.ToString());
        Assert.Contains("Cart interact: hold=False, alt(after merge)=True, modifierKey=True, stowed=False", log.ToString());
        Assert.Contains("Stow check: straight back ray: nothing within 2.30 m", log.ToString());
    }
}

/*
 * Checks the plug-in's life cycle and logging. Unloading hands the game back its own use and
 * hover, and loading again brings the stow back. Each spawned cart gets one StowedKeeper, and the
 * diagnostic flags write their lines. Logged captures what is written to the console while an
 * action runs.
 */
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
        string log = Logged(() =>
        {
            // Destroying the plug-in's object unloads it; Load runs inside the capture so that its
            // loaded line is caught.
            UnityEngine.Object.Destroy(Plugin.Instance.gameObject);
            Assert.Equal("Cart\n[<color=yellow><b>E</b></color>] Attach", Cart.GetHoverText());
            Use(Player, KeyCode.LeftShift);
            Assert.True(Cart.IsAttached());
            Load();
        });
        Assert.Contains($"{Plugin.PluginName} {Plugin.PluginVersion} loaded.", log);
        Assert.EndsWith("] Stow", Cart.GetHoverText());
        // The cart is still attached from the unpatched use, so the reloaded plug-in refuses to
        // stow.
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
        // The flags are fixed in plugin.cs: turning them on there is what this stands for.
        void TurnFlags(bool on)
        {
            foreach (Fixed<bool> flag in new[] { Plugin.LogCartLayout, Plugin.LogInteractions, Plugin.LogStowCheck })
                typeof(Fixed<bool>).GetField("Value").SetValue(flag, on);
        }

        TurnFlags(true);
        string log;
        try
        {
            log = Logged(() =>
            {
                // A cart spawned with the flags on logs its layout; Shift+E with no wall behind
                // logs the use and the stow check steps.
                Prefabs.Cart(new Vector3(5f, 0f, 0f), Quaternion.identity);
                Use(Player, KeyCode.LeftShift);
            });
        }
        finally
        {
            TurnFlags(false);
        }
        Assert.Contains("Cart layout: forward (0.00, 0.00, 1.00), up (0.00, 1.00, 0.00), grab point (local) (0.00, 0.85, 2.00), " +
            "storage (local) (0.00, 0.70, -0.20), renderers: center(local) (0.00, 0.50, 0.40)", log);
        Assert.Contains("Cart interact: hold=False, alt(after merge)=True, modifierKey=True, stowed=False", log);
        Assert.Contains("Stow check: straight back ray: nothing within 2.30 m", log);
    }

    // What the plug-in's log, which writes to the console, printed while the action ran.
    private static string Logged(Action action)
    {
        // Restored in finally, so a failing action still gives the console back to later tests.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}

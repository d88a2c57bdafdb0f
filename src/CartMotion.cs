using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EnigmasTidyCart;

/// <summary>
/// Plays the stow and unstow sequences: the player puts their hand items away, walks to the grab
/// point, turns to the cart and crouches, then the cart tips about its back-bottom edge. The cart
/// is busy and the player is held from the start of a sequence to its end.
/// </summary>
internal static class CartMotion
{
    // Carts mid-sequence. HandleInteract swallows every Use on them.
    private static readonly HashSet<Vagon> Busy = new HashSet<Vagon>();

    /// <summary>
    /// While a sequence runs, PlayerLockPatch zeroes the local player's controls.
    /// </summary>
    internal static bool Locked => Busy.Count > 0;

    /// <summary>
    /// While true, PlayerLockPatch hands WalkDir to the player's own movement.
    /// </summary>
    internal static bool WalkActive { get; private set; }
    internal static Vector3 WalkDir { get; private set; }

    internal static bool IsBusy(Vagon cart)
    {
        return Busy.Contains(cart);
    }

    /// <summary>
    /// stowPos, stowRot and pivotLocal are what StowCheck.Evaluate put out.
    /// </summary>
    internal static void BeginStow(Vagon cart, Player player, Vector3 stowPos, Quaternion stowRot, Vector3 pivotLocal)
    {
        Begin(cart, player, stowPos, stowRot, pivotLocal, true);
    }

    internal static void BeginUnstow(Vagon cart, Player player)
    {
        // Nothing of the stow is kept in memory, so a cart stowed in an earlier session unstows
        // the same way: the pose it will lie in is worked out from the pose it stands in.
        Transform t = cart.transform;
        Vector3 pivotLocal = StowCheck.PivotLocal(cart);
        // Tipped up, the cart's up axis points back to the wall, so flattened and turned round it
        // is the way the cart faced before stowing.
        Vector3 faced = -t.up;
        faced.y = 0f;
        Quaternion lieRot = Quaternion.LookRotation(faced, Vector3.up);
        // The edge it tips about stays where it is.
        Vector3 liePos = t.TransformPoint(pivotLocal) - lieRot * pivotLocal;
        Begin(cart, player, liePos, lieRot, pivotLocal, false);
    }

    private static void Begin(Vagon cart, Player player, Vector3 toPos, Quaternion toRot, Vector3 pivotLocal, bool stow)
    {
        Busy.Add(cart);
        Plugin.Instance.StartCoroutine(Run(cart, player, toPos, toRot, pivotLocal, stow));
    }

    private static IEnumerator Run(Vagon cart, Player player, Vector3 toPos, Quaternion toRot, Vector3 pivotLocal, bool stow)
    {
        Transform t = cart.transform;
        Transform body = player.transform;
        Vector3 fromPos = t.position;
        Quaternion fromRot = t.rotation;

        // The player stands in front of the grab point of the cart as it lies: before the stow,
        // or after the unstow.
        Vector3 grabLocal = t.InverseTransformPoint(cart.m_attachPoint.position);
        Quaternion lieRot = stow ? fromRot : toRot;
        Vector3 ahead = lieRot * Vector3.forward;
        ahead.y = 0f;
        ahead.Normalize();
        Vector3 stand = (stow ? fromPos : toPos) + lieRot * grabLocal + ahead * Plugin.StandDistance.Value;
        stand.y = body.position.y;

        player.HideHandItems();
        yield return new WaitForSeconds(Plugin.EquipSeconds.Value);
        yield return new WaitForSeconds(Plugin.WalkDelaySeconds.Value);

        if (Plugin.RealWalk.Value)
        {
            // The walk gives up after a few seconds, so a player stuck on something is still let go.
            WalkActive = true;
            for (float end = Time.time + 5f; Time.time < end; )
            {
                Vector3 toStand = stand - body.position;
                toStand.y = 0f;
                if (toStand.magnitude < 0.1f)
                    break;
                WalkDir = toStand.normalized;
                yield return null;
            }
            WalkActive = false;
            WalkDir = Vector3.zero;
        }
        else
        {
            body.position = stand;
        }

        Quaternion fromFacing = body.rotation;
        Quaternion facing = Quaternion.LookRotation(-ahead, Vector3.up);
        for (float s = 0f; s < 1f; s += Time.deltaTime / Plugin.TurnSeconds.Value)
        {
            body.rotation = Quaternion.Slerp(fromFacing, facing, s);
            yield return null;
        }
        body.rotation = facing;

        player.SetCrouch(true);
        yield return new WaitForSeconds(Plugin.CrouchSeconds.Value);
        player.SetCrouch(false);
        if (!stow)
            yield return new WaitForSeconds(Plugin.UnstowTipDelaySeconds.Value);

        // The cart turns about its back-bottom edge while that edge moves to where the end pose
        // puts it. On unstow the two are the same place.
        Vector3 fromEdge = fromPos + fromRot * pivotLocal;
        Vector3 toEdge = toPos + toRot * pivotLocal;
        for (float s = 0f; s < 1f; s += Time.deltaTime / Plugin.TipSeconds.Value)
        {
            Quaternion rot = Quaternion.Slerp(fromRot, toRot, s);
            t.rotation = rot;
            t.position = Vector3.Lerp(fromEdge, toEdge, s) - rot * pivotLocal;
            yield return null;
        }
        t.rotation = toRot;
        t.position = toPos;

        CartState.SetStowedFlag(cart, stow);
        if (stow ? Plugin.StowThumbsUp.Value : Plugin.UnstowThumbsUp.Value)
            player.StartEmote("thumbsup");
        player.ShowHandItems();
        Busy.Remove(cart);
    }
}

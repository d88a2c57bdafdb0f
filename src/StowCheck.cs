/*
 * Decides whether a cart can be tipped back onto its rear against a tall player-built piece, and
 * if so computes the pose it should take. Evaluate drives the work: MeasureBox turns the cart's
 * colliders into cart-local boxes, CastWallRay measures the distance to the wall, and the tilt
 * maths picks the resting corner and how far the tilted cart reaches. A loop then tries spots
 * further and further from the wall, using FindGround for height and OverlapBox with FirstBlocker
 * and Penetration for clearance. The layer masks are filled on the first Evaluate call, and one
 * hidden probe collider is reused across calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnigmasTidyCart
{
    /// <summary>
    /// Works out whether a cart can be stood up against a wall behind it.
    ///
    /// Rays are cast backwards from the cart's box centre (straight, angled
    /// up by SecondRayAngle, and from the left and right sides) to find a
    /// player-built, upright piece at least MinWallHeight tall. The cart is
    /// then tilted by StowedTiltDegrees about its back-bottom edge, set on
    /// the corner it would rest on, and placed WallGap in front of the wall.
    /// Its colliders, shrunk by ClearanceTolerance and cut off at the tested
    /// height, are checked with Physics.OverlapBox; while only tall wall
    /// pieces block, the spot is slid forward in SlideStep steps up to
    /// MaxSlide. Upper pieces overlapping only a little sideways are ignored.
    /// </summary>
    internal static class StowCheck
    {
        // Surfaces whose normal has a larger vertical part are not upright.
        private const float UprightLimit = 0.35f;
        // Space left between the cart and the wall.
        private const float WallGap = 0.03f;
        private const float MinHalfExtent = 0.05f;
        /// <summary>
        /// Taken off ClearanceHeight together with TopMargin to give testTop, the highest tilted
        /// height the test boxes reach.
        /// </summary>
        private const float FloorThickness = 0.13f;
        // Pieces starting at least this high above the ground are upper pieces.
        private const float UpperHeight = 1f;
        private const float TopMargin = 0.05f;
        /// <summary>
        /// Also sets how far above the reference height FindGround starts its downward ray.
        /// </summary>
        private const float MaxSlide = 1.5f;
        /// <summary>
        /// With MaxSlide 1.5 the slide loop tries spots 0, 0.05, … up to 1.5, about 31 in all; the
        /// loop allows 0.001 extra so float build-up does not drop the last step.
        /// </summary>
        private const float SlideStep = 0.05f;

        /// <summary>
        /// Created on the first Penetration call and resized before each use. It is not destroyed
        /// here.
        /// </summary>
        private static BoxCollider _probe;

        /// <summary>
        /// -1 marks the masks as not yet built; Evaluate fills all three together. The clearance
        /// mask adds characters, the wall-ray mask leaves them out, and the ground mask also leaves
        /// out vehicles.
        /// </summary>
        private static int _clearanceMask = -1;
        private static int _wallRayMask = -1;
        private static int _groundMask = -1;

        /// <summary>
        /// Axis-aligned box in cart-local space, used both for the whole cart and for one collider.
        /// </summary>
        private struct LocalBox
        {
            public string Name;
            public Vector3 Min;
            public Vector3 Max;

            public Vector3 Center
            {
                get { return (Min + Max) * 0.5f; }
            }

            public Vector3 Extents
            {
                get { return (Max - Min) * 0.5f; }
            }
        }

        /// <summary>
        /// A part box that has been shrunk and cut off at the tested height, still in unrotated
        /// cart-local space. Evaluate rotates Center by the stow rotation and adds the pose before
        /// calling OverlapBox with Half.
        /// </summary>
        private class TestBox
        {
            public string Name;
            public Vector3 Center;
            public Vector3 Half;
        }

        /// <summary>
        /// Same check, with the pose outputs thrown away.
        /// </summary>
        internal static StowResult Evaluate(Vagon cart)
        {
            return Evaluate(cart, out _, out _, out _);
        }

        /// <summary>
        /// Returns Ok and sets stowPos and stowRot only when a spot is clear. It returns NoWall
        /// when no collider can be measured, the cart's forward is nearly vertical, no ray finds a
        /// valid wall, or every test box is cut away. It returns NoRoom when something blocks.
        /// Unless the result is Ok, the pose outputs keep the cart's current transform.
        /// </summary>
        internal static StowResult Evaluate(Vagon cart, out Vector3 stowPos, out Quaternion stowRot, out Vector3 pivotLocalOut)
        {
            stowPos = cart.transform.position;
            stowRot = cart.transform.rotation;
            pivotLocalOut = Vector3.zero;

            if (_clearanceMask < 0)
            {
                _clearanceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle", "character", "character_net");
                _wallRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
                _groundMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
            }

            Transform root = cart.transform;
            var parts = new List<LocalBox>();
            if (!MeasureBox(cart, out LocalBox box, parts))
            {
                Log("could not measure the cart's colliders");
                return StowResult.NoWall;
            }

            float height = box.Max.y - box.Min.y;
            Log("cart box (local) min " + box.Min.ToString("F2") + " max " + box.Max.ToString("F2") +
                " size " + (box.Max - box.Min).ToString("F2") + ", cart forward " + root.forward.ToString("F2"));

            // Flattened backwards direction. If forward is within about 0.01 of vertical length,
            // no usable horizontal direction remains.
            Vector3 back = -root.forward;
            back.y = 0f;
            if (back.sqrMagnitude < 0.0001f)
                return StowResult.NoWall;
            back.Normalize();

            Vector3 center = root.TransformPoint(box.Center);
            // rayLength is the distance from the centre to the back face plus WallCheckDistance.
            // Example: box z from -1 to 1 gives 1, and with WallCheckDistance 0.5 each ray runs
            // 1.5 m.
            float centerToBack = box.Center.z - box.Min.z;
            float rayLength = centerToBack + Plugin.WallCheckDistance.Value;
            float secondAngle = Plugin.SecondRayAngle.Value * Mathf.Deg2Rad;
            // Example: an angle of 30 degrees gives back·0.866 + up·0.5.
            Vector3 angledDir = (back * Mathf.Cos(secondAngle) + Vector3.up * Mathf.Sin(secondAngle)).normalized;
            // Places the side rays 0.1 m inside the side faces. For carts narrower than 0.2 m this
            // is clamped to 0, so the side rays start from the centre.
            float sideOffset = Mathf.Max(0f, box.Extents.x - 0.1f);
            Vector3 leftOrigin = root.TransformPoint(new Vector3(box.Center.x - sideOffset, box.Center.y, box.Center.z));
            Vector3 rightOrigin = root.TransformPoint(new Vector3(box.Center.x + sideOffset, box.Center.y, box.Center.z));

            bool straight = CastWallRay(cart, center, back, rayLength, "straight back", out RaycastHit straightHit);
            bool angled = CastWallRay(cart, center, angledDir, rayLength, "angled up", out RaycastHit angledHit);
            bool left = CastWallRay(cart, leftOrigin, back, rayLength, "left side", out RaycastHit leftHit);
            bool right = CastWallRay(cart, rightOrigin, back, rayLength, "right side", out RaycastHit rightHit);
            // With RequireBothRays the centre counts only if the straight and the angled ray both
            // pass. Either side ray alone still counts below.
            bool centerOk = Plugin.RequireBothRays.Value ? straight & angled : straight | angled;

            if (!(centerOk | left | right))
            {
                Log("no valid wall (straight " + straight + ", angled " + angled + ", left " + left +
                    ", right " + right + ", both center rays required " + Plugin.RequireBothRays.Value + ")");
                return StowResult.NoWall;
            }

            // Distance along "back" from the box centre to the nearest wall hit.
            float wallDist = float.MaxValue;
            // Centre hits are used only when the centre counts. Projecting onto back makes the
            // angled hit give a horizontal distance too.
            if (centerOk & straight)
                wallDist = Mathf.Min(wallDist, Vector3.Dot(straightHit.point - center, back));
            if (centerOk & angled)
                wallDist = Mathf.Min(wallDist, Vector3.Dot(angledHit.point - center, back));
            if (left)
                wallDist = Mathf.Min(wallDist, Vector3.Dot(leftHit.point - center, back));
            if (right)
                wallDist = Mathf.Min(wallDist, Vector3.Dot(rightHit.point - center, back));

            float tolerance = Plugin.ClearanceTolerance.Value;
            float cartLength = box.Max.z - box.Min.z;
            float clearanceHeight = Plugin.ClearanceHeight.Value;
            // Clamped so the cart is tipped between upright (90) and 40 degrees past upright.
            float tiltDeg = Mathf.Clamp(Plugin.StowedTiltDegrees.Value, 90f, 130f);
            float sinTilt = Mathf.Sin(tiltDeg * Mathf.Deg2Rad);
            float cosTilt = Mathf.Cos(tiltDeg * Mathf.Deg2Rad);
            // Example: ClearanceHeight 2.5 gives a testTop of 2.5 − 0.13 − 0.05 = 2.32 m above the
            // resting corner.
            float testTop = clearanceHeight - FloorThickness - TopMargin;
            Vector3 pivotLocal = new Vector3(box.Center.x, box.Min.y, box.Min.z);
            pivotLocalOut = pivotLocal;

            // The corner that ends up lowest once tilted is the one the cart rests on.
            float minReach = float.MaxValue;
            float restY = 0f;
            float restZ = 0f;
            // Bit 1 (x) is skipped because tilting is about the x axis. reachDown is a corner's
            // height after pitching by −tilt: y·cos + z·sin, measured from the back-bottom edge.
            // At 90 degrees it equals z, so a back-face corner wins, and the tie-break on smaller
            // y picks the bottom one. At 110 degrees cos is −0.342, so the corner at y=1, z=0
            // scores −0.342, ends up lower, and becomes the resting corner.
            for (int i = 0; i < parts.Count; i++)
            {
                for (int corner = 0; corner < 8; corner++)
                {
                    float y = ((corner & 2) == 0 ? parts[i].Min.y : parts[i].Max.y) - box.Min.y;
                    float z = ((corner & 4) == 0 ? parts[i].Min.z : parts[i].Max.z) - box.Min.z;
                    float reachDown = sinTilt * z + cosTilt * y;
                    if (reachDown < minReach - 0.0001f || Mathf.Abs(reachDown - minReach) <= 0.0001f && y < restY)
                    {
                        minReach = reachDown;
                        restY = y;
                        restZ = z;
                    }
                }
            }
            // The resting point sits on the cart's centre line in x. Only y and z come from the
            // chosen corner.
            Vector3 restLocal = new Vector3(box.Center.x, box.Min.y + restY, box.Min.z + restZ);

            // How far the tilted cart reaches toward the wall from its resting corner.
            float reach = 0f;
            // After the pitch, a corner's distance toward the wall from the resting corner is
            // y·sin − z·cos. The largest such value is the gap the stowed cart needs. At 90
            // degrees it is simply the top of the cart above the resting corner.
            for (int i = 0; i < parts.Count; i++)
            {
                for (int corner = 0; corner < 8; corner++)
                {
                    float y = ((corner & 2) == 0 ? parts[i].Min.y : parts[i].Max.y) - box.Min.y - restY;
                    float z = ((corner & 4) == 0 ? parts[i].Min.z : parts[i].Max.z) - box.Min.z - restZ;
                    reach = Mathf.Max(reach, sinTilt * y - cosTilt * z);
                }
            }
            // A reach this small is replaced by the full box height.
            if (reach < 0.1f)
                reach = height;

            Log("tilt " + tiltDeg.ToString("F0") + " degrees: rests on the corner " + restY.ToString("F2") +
                " m along Y and " + restZ.ToString("F2") + " m along Z from the back-bottom edge; the part that reaches the wall first is " +
                reach.ToString("F2") + " m from it.");

            var tests = new List<TestBox>();
            for (int i = 0; i < parts.Count; i++)
            {
                LocalBox part = parts[i];
                // The inset is capped at 40% of the part's size so thin parts keep some thickness.
                // Example: tolerance 0.05 on a 0.1 m thick part gives 0.04.
                float insetX = Mathf.Min(tolerance, (part.Max.x - part.Min.x) * 0.4f);
                float insetY = Mathf.Min(tolerance, (part.Max.y - part.Min.y) * 0.4f);
                float insetZ = Mathf.Min(tolerance, (part.Max.z - part.Min.z) * 0.4f);
                // The test box starts at least the tolerance in front of the back face, so the
                // resting edge does not count as touching the floor.
                float zMin = Mathf.Max(part.Min.z + insetZ, box.Min.z + tolerance);
                float midY = (part.Min.y + part.Max.y) * 0.5f - box.Min.y;
                // zLimit is the distance from the back face at which the part's middle height,
                // once tilted, reaches testTop above the resting corner. It solves z·sin +
                // midY·cos − minReach = testTop. At 90 degrees with minReach 0, this gives zLimit
                // = testTop.
                float zLimit = (testTop + minReach - cosTilt * midY) / sinTilt;
                float zMax = part.Max.z - box.Min.z > zLimit ? box.Min.z + zLimit : part.Max.z - insetZ;
                // Parts lying wholly above the tested height, or cut to a sliver thinner than 0.02
                // m, are left out.
                if (zMax - zMin < 0.02f)
                    continue;

                Vector3 min = new Vector3(part.Min.x + insetX, part.Min.y + insetY, zMin);
                Vector3 max = new Vector3(part.Max.x - insetX, part.Max.y - insetY, zMax);
                tests.Add(new TestBox
                {
                    Name = part.Name,
                    Center = (min + max) * 0.5f,
                    Half = (max - min) * 0.5f
                });
            }

            Log("test volume: " + tests.Count + " cart parts, cart length " + cartLength.ToString("F2") +
                " m, tested up to " + testTop.ToString("F2") + " m above the base (ClearanceHeight " +
                clearanceHeight.ToString("F2") + " m measured to a floor's top surface, minus " +
                (FloorThickness + TopMargin).ToString("F2") + " m for its thickness)");
            if (tests.Count == 0)
                return StowResult.NoWall;

            // Faces the cart away from the wall, then pitches it by −tilt about its own x axis so
            // the back comes down to the ground.
            Quaternion stowRotation = Quaternion.LookRotation(-back, Vector3.up) * Quaternion.Euler(-tiltDeg, 0f, 0f);
            // The pivot's current height serves as the ground height wherever FindGround finds
            // nothing.
            float baseY = root.TransformPoint(pivotLocal).y;
            // Places the resting point so the tilted cart's farthest point stays WallGap short of
            // the wall. Example: wall at 1.2 and reach 0.9 give 1.2 − 0.9 − 0.03 = 0.27 m from the
            // centre.
            float startDist = wallDist - reach - WallGap;
            string lastBlock = "nothing";
            int spots = 0;

            for (float slide = 0f; slide <= MaxSlide + 0.001f; slide += SlideStep)
            {
                // Each step moves the spot one SlideStep further from the wall.
                float dist = startDist - slide;
                Vector3 spot = center + back * dist;
                if (!FindGround(cart, spot, baseY, out float groundY))
                    groundY = baseY;

                // Root position chosen so that the rotated resting corner lands exactly on the
                // spot at ground height.
                Vector3 pose = new Vector3(spot.x, groundY, spot.z) - stowRotation * restLocal;
                spots++;

                string detail = "";
                string partName = "";
                Collider blocker = null;
                // Stops at the first test box that is blocked. partName keeps which cart part hit
                // something, for the log.
                for (int i = 0; i < tests.Count && blocker == null; i++)
                {
                    Vector3 boxCenter = pose + stowRotation * tests[i].Center;
                    blocker = FirstBlocker(
                        Physics.OverlapBox(boxCenter, tests[i].Half, stowRotation, _clearanceMask, QueryTriggerInteraction.Ignore),
                        root, boxCenter, stowRotation, tests[i].Half, groundY, out detail);
                    if (blocker != null)
                        partName = tests[i].Name;
                }

                if (blocker == null)
                {
                    stowPos = pose;
                    stowRot = stowRotation;
                    Log("wall at " + wallDist.ToString("F2") + " m along back from the cart center. Fits after sliding " +
                        slide.ToString("F2") + " m forward from the wall contact; stowed pose position " + pose.ToString("F2") +
                        ", rotation (euler) " + stowRotation.eulerAngles.ToString("F1") + ", base moves " +
                        (dist - centerToBack).ToString("F2") + " m along back, ground height " + groundY.ToString("F2"));
                    return StowResult.Ok;
                }

                // A tall player-built blocker means sliding further from the wall may help. Any
                // other blocker ends the search at once with NoRoom.
                bool wallLike = IsWallLike(blocker);
                lastBlock = Describe(blocker, wallLike, groundY) + (detail.Length > 0 ? ", " + detail : "") +
                            ", hit by cart part '" + partName + "'";
                if (!wallLike)
                {
                    Log("blocked at " + slide.ToString("F2") + " m of sliding by " + lastBlock + ": not a tall wall piece, so it blocks");
                    return StowResult.NoRoom;
                }
                // Logged only for the first spot, so the slide steps do not repeat the message.
                if (slide == 0f)
                    Log("first spot blocked by " + lastBlock + ", sliding forward to look for room");
            }

            // Every spot was blocked by wall-like pieces.
            Log("wall at " + wallDist.ToString("F2") + " m, but the cart does not fit at any of " + spots +
                " spots tried; last blocked by " + lastBlock);
            return StowResult.NoRoom;
        }

        /// <summary>
        /// The cart's back-bottom edge in cart-local space, the edge it tips about, as Evaluate
        /// puts it out. Zero if measuring fails.
        /// </summary>
        internal static Vector3 PivotLocal(Vagon cart)
        {
            // Measures the colliders again on each call and discards the part list, so the result
            // matches the pivot Evaluate outputs for the same colliders.
            if (!MeasureBox(cart, out LocalBox box, new List<LocalBox>()))
                return Vector3.zero;
            return new Vector3(box.Center.x, box.Min.y, box.Min.z);
        }

        private static bool IsWallLike(Collider c)
        {
            // Same player-built and height test as CastWallRay, without the upright-surface test.
            Piece piece = c.GetComponentInParent<Piece>();
            return piece != null && piece.IsPlacedByPlayer() && PieceHeight(piece) >= Plugin.MinWallHeight.Value;
        }

        private static string Describe(Collider c, bool wallLike, float groundY)
        {
            // Used only for log text. Heights are given relative to the ground found for the spot
            // being tested.
            Piece piece = c.GetComponentInParent<Piece>();
            Bounds bounds = c.bounds;
            string pieceName = piece != null ? piece.name : "no piece";
            string rootName = c.transform.root != null ? c.transform.root.name : "?";
            return "'" + c.name + "' on '" + pieceName + "' (root '" + rootName + "', layer " +
                   LayerMask.LayerToName(c.gameObject.layer) +
                   (piece != null ? ", " + (piece.IsPlacedByPlayer() ? "player-built" : "not player-built") : "") +
                   ", " + (wallLike ? "wall-like" : "not wall-like") + "), size " + bounds.size.ToString("F2") +
                   ", from " + (bounds.min.y - groundY).ToString("F2") + " to " + (bounds.max.y - groundY).ToString("F2") +
                   " m above the ground at the base";
        }

        /// <summary>
        /// Returns the first overlapping collider that is neither part of the cart nor forgiven, or
        /// null when the spot is clear. A piece whose bottom is at least UpperHeight above the
        /// ground is forgiven when its push direction is mostly horizontal (|y| &lt; 0.5) and its
        /// depth is at most UpperSideForgiveness. If the depth cannot be measured, the collider
        /// still blocks.
        /// </summary>
        private static Collider FirstBlocker(Collider[] overlaps, Transform cart, Vector3 boxCenter, Quaternion rotation, Vector3 half, float groundY, out string detail)
        {
            detail = "";
            for (int i = 0; i < overlaps.Length; i++)
            {
                Collider other = overlaps[i];
                // IsChildOf is also true for the cart's own transform, so the root's colliders are
                // skipped too.
                if (other.transform.IsChildOf(cart))
                    continue;

                if (Penetration(other, boxCenter, rotation, half, out Vector3 dir, out float depth))
                {
                    bool upper = other.bounds.min.y - groundY >= UpperHeight;
                    bool sideways = Mathf.Abs(dir.y) < 0.5f;
                    if (upper & sideways && depth <= Plugin.UpperSideForgiveness.Value)
                    {
                        Piece piece = other.GetComponentInParent<Piece>();
                        Log("ignored '" + other.name + "' on '" + (piece != null ? piece.name : "no piece") +
                            "': upper piece overlapping only " + depth.ToString("F3") + " m sideways (limit " +
                            Plugin.UpperSideForgiveness.Value.ToString("F2") + ")");
                        continue;
                    }
                    detail = "overlap " + depth.ToString("F3") + " m, push direction " + dir.ToString("F2");
                }
                else
                {
                    detail = "overlap depth could not be measured";
                }
                return other;
            }
            return null;
        }

        /// <summary>
        /// ComputePenetration is given boxCenter and rotation as the probe's pose, so the probe's
        /// real position far below the world does not matter; only its size is set here. Any
        /// exception is logged and treated as an overlap that could not be measured.
        /// </summary>
        private static bool Penetration(Collider c, Vector3 boxCenter, Quaternion rotation, Vector3 half, out Vector3 dir, out float depth)
        {
            dir = Vector3.zero;
            depth = 0f;
            try
            {
                if (_probe == null)
                {
                    var probe = new GameObject("EnigmasTidyCartProbe");
                    probe.hideFlags = HideFlags.HideAndDontSave;
                    probe.layer = 2; // Ignore Raycast
                    probe.transform.position = new Vector3(0f, -5000f, 0f);
                    _probe = probe.AddComponent<BoxCollider>();
                }
                _probe.size = half * 2f;
                return Physics.ComputePenetration(_probe, boxCenter, rotation, c, c.transform.position, c.transform.rotation, out dir, out depth);
            }
            catch (Exception e)
            {
                Log("could not measure overlap depth: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Casts 4 m down from MaxSlide above refY, which covers ground from 1.5 m above to 2.5 m
        /// below the reference. It takes the nearest hit that does not belong to the cart. On a
        /// miss it returns false with groundY left at refY.
        /// </summary>
        private static bool FindGround(Vagon cart, Vector3 flat, float refY, out float groundY)
        {
            groundY = refY;
            RaycastHit[] hits = Physics.RaycastAll(new Vector3(flat.x, refY + MaxSlide, flat.z), Vector3.down, 4f, _groundMask, QueryTriggerInteraction.Ignore);
            // RaycastAll gives hits in no set order, so they are sorted nearest first.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            for (int i = 0; i < hits.Length; i++)
            {
                if (!hits[i].collider.transform.IsChildOf(cart.transform))
                {
                    groundY = hits[i].point.y;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each enabled non-trigger collider, the eight corners of its own shape are carried
        /// from collider-local space to world space and then into cart-local space. Colliders whose
        /// shape is not known use their world AABB corners, which is larger when rotated. Each part
        /// box is added to parts, and their union becomes box. Returns false when no collider
        /// qualifies.
        /// </summary>
        private static bool MeasureBox(Vagon cart, out LocalBox box, List<LocalBox> parts)
        {
            Transform root = cart.transform;
            box = default(LocalBox);
            bool any = false;
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;

            foreach (Collider collider in cart.GetComponentsInChildren<Collider>())
            {
                if (collider.isTrigger || !collider.enabled)
                    continue;

                bool local = GetLocalShape(collider, out Vector3 shapeCenter, out Vector3 shapeExtents, out string kind);
                Vector3 partMin = Vector3.zero;
                Vector3 partMax = Vector3.zero;
                bool partAny = false;
                if (local)
                {
                    for (int corner = 0; corner < 8; corner++)
                    {
                        Vector3 point = shapeCenter + new Vector3(
                            (corner & 1) == 0 ? -shapeExtents.x : shapeExtents.x,
                            (corner & 2) == 0 ? -shapeExtents.y : shapeExtents.y,
                            (corner & 4) == 0 ? -shapeExtents.z : shapeExtents.z);
                        AddPoint(root.InverseTransformPoint(collider.transform.TransformPoint(point)), ref partMin, ref partMax, ref partAny);
                    }
                }
                else
                {
                    Bounds bounds = collider.bounds;
                    for (int corner = 0; corner < 8; corner++)
                    {
                        Vector3 point = new Vector3(
                            (corner & 1) == 0 ? bounds.min.x : bounds.max.x,
                            (corner & 2) == 0 ? bounds.min.y : bounds.max.y,
                            (corner & 4) == 0 ? bounds.min.z : bounds.max.z);
                        AddPoint(root.InverseTransformPoint(point), ref partMin, ref partMax, ref partAny);
                    }
                }

                parts.Add(new LocalBox { Name = collider.name, Min = partMin, Max = partMax });
                Log("collider '" + collider.name + "' " + kind + (local ? "" : " (world bounds, may be oversize)") +
                    " local min " + partMin.ToString("F2") + " max " + partMax.ToString("F2"));

                if (!any)
                {
                    min = partMin;
                    max = partMax;
                    any = true;
                }
                else
                {
                    min = Vector3.Min(min, partMin);
                    max = Vector3.Max(max, partMax);
                }
            }

            if (!any)
                return false;

            box.Min = min;
            box.Max = max;
            return true;
        }

        /// <summary>
        /// The first point seeds both min and max, so a zero start value never leaks into the box.
        /// </summary>
        private static void AddPoint(Vector3 p, ref Vector3 min, ref Vector3 max, ref bool any)
        {
            if (!any)
            {
                min = p;
                max = p;
                any = true;
                return;
            }
            min = Vector3.Min(min, p);
            max = Vector3.Max(max, p);
        }

        /// <summary>
        /// Gives the shape's box in the collider's own space. A mesh uses its shared mesh bounds. A
        /// capsule's long half-axis is at least its radius: height 1 with radius 0.6 gives 0.6.
        /// Direction 0, 1 and 2 mean x, y and z. Any other collider, or a mesh collider with no
        /// mesh, returns false.
        /// </summary>
        private static bool GetLocalShape(Collider c, out Vector3 center, out Vector3 extents, out string kind)
        {
            center = Vector3.zero;
            extents = Vector3.zero;
            kind = c.GetType().Name;

            BoxCollider boxCollider = c as BoxCollider;
            if (boxCollider != null)
            {
                center = boxCollider.center;
                extents = boxCollider.size * 0.5f;
                return true;
            }

            MeshCollider meshCollider = c as MeshCollider;
            if (meshCollider != null && meshCollider.sharedMesh != null)
            {
                center = meshCollider.sharedMesh.bounds.center;
                extents = meshCollider.sharedMesh.bounds.extents;
                return true;
            }

            CapsuleCollider capsule = c as CapsuleCollider;
            if (capsule != null)
            {
                center = capsule.center;
                float halfLength = Mathf.Max(capsule.height * 0.5f, capsule.radius);
                extents = new Vector3(capsule.radius, capsule.radius, capsule.radius);
                if (capsule.direction == 0)
                    extents.x = halfLength;
                else if (capsule.direction == 1)
                    extents.y = halfLength;
                else
                    extents.z = halfLength;
                return true;
            }

            SphereCollider sphere = c as SphereCollider;
            if (sphere != null)
            {
                center = sphere.center;
                extents = new Vector3(sphere.radius, sphere.radius, sphere.radius);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the nearest hit outside the cart is judged. If it is not a player-built piece, not
        /// upright, or too short, the ray fails without looking past it. On success the hit is
        /// returned.
        /// </summary>
        private static bool CastWallRay(Vagon cart, Vector3 origin, Vector3 dir, float length, string label, out RaycastHit result)
        {
            result = default(RaycastHit);
            RaycastHit[] hits = Physics.RaycastAll(origin, dir, length, _wallRayMask, QueryTriggerInteraction.Ignore);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit hit = hits[i];
                if (hit.collider.transform.IsChildOf(cart.transform))
                    continue;

                Piece piece = hit.collider.GetComponentInParent<Piece>();
                if (piece == null || !piece.IsPlacedByPlayer())
                {
                    Log(label + " ray: first hit '" + hit.collider.name + "' is not a player-built piece");
                    return false;
                }
                if (Mathf.Abs(hit.normal.y) > UprightLimit)
                {
                    Log(label + " ray: '" + piece.name + "' surface is not upright (normal y " + hit.normal.y.ToString("F2") + ")");
                    return false;
                }
                float pieceHeight = PieceHeight(piece);
                if (pieceHeight < Plugin.MinWallHeight.Value)
                {
                    Log(label + " ray: '" + piece.name + "' is only " + pieceHeight.ToString("F2") + " m tall (minimum " +
                        Plugin.MinWallHeight.Value.ToString("F2") + ")");
                    return false;
                }
                Log(label + " ray: wall '" + piece.name + "', " + pieceHeight.ToString("F2") + " m tall, " +
                    hit.distance.ToString("F2") + " m from the cart center");
                result = hit;
                return true;
            }
            Log(label + " ray: nothing within " + length.ToString("F2") + " m");
            return false;
        }

        /// <summary>
        /// Vertical span of the world bounds of the piece's non-trigger colliders, or 0 when it has
        /// none.
        /// </summary>
        private static float PieceHeight(Piece piece)
        {
            Collider[] colliders = piece.GetComponentsInChildren<Collider>();
            bool any = false;
            float minY = 0f;
            float maxY = 0f;
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].isTrigger)
                    continue;
                Bounds bounds = colliders[i].bounds;
                if (!any)
                {
                    minY = bounds.min.y;
                    maxY = bounds.max.y;
                    any = true;
                }
                else
                {
                    minY = Mathf.Min(minY, bounds.min.y);
                    maxY = Mathf.Max(maxY, bounds.max.y);
                }
            }
            if (!any)
                return 0f;
            return maxY - minY;
        }

        /// <summary>
        /// Writes only when LogStowCheck is on.
        /// </summary>
        private static void Log(string text)
        {
            if (Plugin.LogStowCheck.Value)
                Plugin.Log.LogInfo("Stow check: " + text);
        }
    }
}

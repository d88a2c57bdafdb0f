// Stand-in for Unity's colliders and physics queries (the engine can't be had here), with real
// geometry: every collider counts as its box, placed in the world through its transform.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction
{
    UseGlobal,
    Ignore,
    Collide
}

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;

    // The box the collider counts as, in its object's space.
    internal virtual Vector3 Center => Vector3.zero;
    internal virtual Vector3 Extents => Vector3.zero;

    public Bounds bounds => Physics.WorldBounds(transform, Center, Extents);
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = new Vector3(1f, 1f, 1f);
    internal override Vector3 Center => center;
    internal override Vector3 Extents => size * 0.5f;
}

public class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    internal override Vector3 Center => center;
    internal override Vector3 Extents => new Vector3(radius, radius, radius);
}

public class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    public float height = 2f;
    // 0, 1 and 2 for x, y and z.
    public int direction = 1;
    internal override Vector3 Center => center;

    internal override Vector3 Extents
    {
        get
        {
            float half = Mathf.Max(height * 0.5f, radius);
            return new Vector3(direction == 0 ? half : radius, direction == 1 ? half : radius, direction == 2 ? half : radius);
        }
    }
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh;
    /// <summary>
    /// Without a mesh this is a zero-size box at its object's origin, which OverlapBox and
    /// ComputePenetration still find inside other boxes; in Unity it collides with nothing.
    /// </summary>
    internal override Vector3 Center => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
    internal override Vector3 Extents => sharedMesh != null ? sharedMesh.bounds.extents : Vector3.zero;
}

public struct RaycastHit
{
    public Vector3 point;
    public Vector3 normal;
    public float distance;
    public Collider collider;
}

public static class Physics
{
    internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 extents)
    {
        Quaternion r = t.rotation;
        Vector3 e = Vector3.zero;
        for (int i = 0; i < 3; i++)
        {
            Vector3 axis = r * Axis(i) * extents[i];
            e += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
        }
        return new Bounds(t.TransformPoint(center), e * 2f);
    }

    private static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

    /// <summary>
    /// Only Ignore drops triggers, so UseGlobal acts as Collide; in Unity it follows
    /// Physics.queriesHitTriggers, which is on by default.
    /// </summary>
    private static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction triggers) =>
        GameObject.All.Where(g => g.activeInHierarchy && (layerMask & 1 << g.layer) != 0)
            .SelectMany(g => g.components.OfType<Collider>())
            .Where(c => c.enabled && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

    /// <summary>
    /// Every box the ray enters within maxDistance, in no particular order. A box the ray starts
    /// inside is not hit, as in the engine.
    /// </summary>
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        var hits = new List<RaycastHit>();
        direction.Normalize();
        foreach (Collider c in Live(layerMask, queryTriggerInteraction))
        {
            Quaternion r = c.transform.rotation;
            Quaternion inv = Quaternion.Inverse(r);
            Vector3 o = inv * (origin - c.transform.TransformPoint(c.Center)), d = inv * direction, e = c.Extents;
            float enter = float.MinValue, exit = float.MaxValue;
            Vector3 normal = Vector3.zero;
            bool miss = false;
            for (int i = 0; i < 3 && !miss; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    miss = Mathf.Abs(o[i]) > e[i];
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (Mathf.Min(t1, t2) > enter)
                {
                    enter = Mathf.Min(t1, t2);
                    normal = Axis(i) * (d[i] > 0f ? -1f : 1f);
                }
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            if (miss || enter > exit || enter < 0f || enter > maxDistance)
                continue;
            hits.Add(new RaycastHit { point = origin + direction * enter, normal = r * normal, distance = enter, collider = c });
        }
        return hits.ToArray();
    }

    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Live(layerMask, queryTriggerInteraction).Where(c =>
            Separate(center, orientation, halfExtents, c.transform.TransformPoint(c.Center), c.transform.rotation, c.Extents, out _, out _)).ToArray();

    /// <summary>
    /// The direction and depth that push colliderA, at its given pose, out of colliderB; false when
    /// they are apart.
    /// </summary>
    public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
        Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance) =>
        Separate(positionA + rotationA * colliderA.Center, rotationA, colliderA.Extents,
            positionB + rotationB * colliderB.Center, rotationB, colliderB.Extents, out direction, out distance);

    // Separating axis test of two oriented boxes. On overlap, the axis of least overlap gives the
    // push out of b and its depth.
    private static bool Separate(Vector3 ca, Quaternion ra, Vector3 ea, Vector3 cb, Quaternion rb, Vector3 eb, out Vector3 push, out float depth)
    {
        Vector3[] a = { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward };
        Vector3[] b = { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
        var axes = new List<Vector3>(a.Concat(b));
        foreach (Vector3 u in a)
            foreach (Vector3 v in b)
                if (Vector3.Cross(u, v).sqrMagnitude > 1e-6f)
                    axes.Add(Vector3.Cross(u, v).normalized);
        push = Vector3.zero;
        depth = float.MaxValue;
        foreach (Vector3 l in axes)
        {
            float reach = 0f;
            for (int i = 0; i < 3; i++)
                reach += Mathf.Abs(Vector3.Dot(a[i], l)) * ea[i] + Mathf.Abs(Vector3.Dot(b[i], l)) * eb[i];
            float apart = Vector3.Dot(cb - ca, l);
            float overlap = reach - Mathf.Abs(apart);
            if (overlap <= 0f)
            {
                push = Vector3.zero;
                depth = 0f;
                return false;
            }
            if (overlap < depth)
            {
                depth = overlap;
                push = apart > 0f ? -l : l;
            }
        }
        return true;
    }
}

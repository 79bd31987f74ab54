// Stand-in for the Unity engine: the members that are called, no renderer, physics solver or sockets. The host
// sets input, clock and ground; every peer's copy is in this process, so network messages are plain calls.
using System;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine;

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => default;
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
    public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
    public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => N.Vector3.Lerp(a, b, Math.Clamp(t, 0, 1));
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    N.Quaternion q;
    public static implicit operator Quaternion(N.Quaternion q) => new Quaternion { q = q };
    public static Quaternion identity => N.Quaternion.Identity;
    public static Quaternion operator *(Quaternion a, Quaternion b) => a.q * b.q;
    public static Vector3 operator *(Quaternion a, Vector3 v) => N.Vector3.Transform(v, a.q);
    public static Quaternion Inverse(Quaternion a) => N.Quaternion.Inverse(a.q);
    public static Quaternion AngleAxis(float degrees, Vector3 axis) => N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), degrees * MathF.PI / 180);
    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        N.Vector3 f = from, t = to;
        float w = MathF.Sqrt(f.LengthSquared() * t.LengthSquared()) + N.Vector3.Dot(f, t);
        // None for the zero normal of a missed Raycast.
        return w < 1e-6f ? identity : N.Quaternion.Normalize(new N.Quaternion(N.Vector3.Cross(f, t), w));
    }
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Lerp(a.q, b.q, Math.Clamp(t, 0, 1));
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Slerp(a.q, b.q, Math.Clamp(t, 0, 1));
    // Degrees in [0, 360), in Rotate's order.
    public Vector3 eulerAngles
    {
        get
        {
            Vector3 f = this * new Vector3(0, 0, 1), u = this * Vector3.up, r = this * new Vector3(1, 0, 0);
            return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1, 1))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
        }
    }
    static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static int Min(int a, int b) => Math.Min(a, b);
}

public class Object
{
    // Copies the GameObject, and returns the copy's matching component for a component.
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        GameObject source = original as GameObject ?? ((Component)original).gameObject, copy = new GameObject();
        (copy.transform.position, copy.transform.rotation) = (position, rotation);
        // Only the source's own components are copied, shallowly and without Awake, and its
        // children are not copied; Unity's Instantiate clones the whole hierarchy and wakes the
        // copies.
        foreach (Component c in source.components)
        {
            Component k = (Component)c.MemberwiseClone();
            k.gameObject = copy;
            copy.components.Add(k);
        }
        return original is GameObject ? copy : copy.components[source.components.IndexOf((Component)original)];
    }
    /// <summary>
    /// Every component is scanned in creation order, but Transforms are not in components, so
    /// neither this nor GetComponent finds them, unlike Unity.
    /// </summary>
    public static T[] FindObjectsOfType<T>() => GameObject.scene.SelectMany(g => g.components).OfType<T>().ToArray();
}

public class GameObject : Object
{
    internal static List<GameObject> scene = new();
    public List<Component> components = new();
    public Transform transform;
    public GameObject()
    {
        transform = new Transform { gameObject = this };
        scene.Add(this);
    }
    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        // Only a public Awake is found, unlike Unity, which also calls private ones.
        typeof(T).GetMethod("Awake")?.Invoke(c, null);
        return c;
    }
    public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
    public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public Component[] GetComponentsInChildren(Type type) => gameObject.components.FindAll(type.IsInstanceOfType)
        .Concat(transform.children.SelectMany(c => c.GetComponentsInChildren(type))).ToArray();
}

public class MonoBehaviour : Component { }

// Unlike the engine's, a new parent keeps the pose relative to it.
public class Transform : Component
{
    Vector3 localPosition;
    Quaternion localRotation = Quaternion.identity;
    Transform parentTransform;
    internal List<Transform> children = new();
    /// <summary>
    /// A null parent throws here, while Unity accepts it to detach; the old parent also keeps this
    /// child in its list.
    /// </summary>
    public Transform parent { set => (parentTransform = value).children.Add(this); }
    public Transform root => parentTransform?.root ?? this;
    Vector3 parentPosition => parentTransform?.position ?? Vector3.zero;
    Quaternion parentRotation => parentTransform?.rotation ?? Quaternion.identity;
    public Vector3 position
    {
        get => parentPosition + parentRotation * localPosition;
        set => localPosition = Quaternion.Inverse(parentRotation) * (value - parentPosition);
    }
    public Quaternion rotation
    {
        get => parentRotation * localRotation;
        set => localRotation = Quaternion.Inverse(parentRotation) * value;
    }
    public Vector3 forward => rotation * new Vector3(0, 0, 1);
    // The engine's order: z first, then x, then y.
    public void Rotate(float x, float y, float z) => rotation = rotation * N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180);
    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
}

public enum ForceMode { VelocityChange }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool freezeRotation, useGravity = true;
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    public void AddRelativeForce(Vector3 force, ForceMode mode) => velocity += transform.rotation * force;
}

public class Collider : Component { }

public class CapsuleCollider : Collider
{
    public float radius = 0.5f, height = 2;
    // Upright, centred on its transform.
    public Bounds bounds => new Bounds { min = transform.position - new Vector3(radius, height / 2, radius) };
}

public struct Bounds { public Vector3 min; }
public struct ContactPoint { public Vector3 point; }
public class Collision { public ContactPoint[] contacts; }
public struct RaycastHit { public Vector3 normal; }

public static class Physics
{
    // The one flat ground, through the origin; none while the normal is zero.
    public static Vector3 groundNormal;
    static HashSet<(Collider, Collider)> ignored = new();
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
    {
        float distance = -N.Vector3.Dot(origin, groundNormal) / N.Vector3.Dot(direction, groundNormal);
        // Parallel to the ground, distance is infinite or NaN.
        bool hits = distance >= 0 && float.IsFinite(distance);
        hit = hits ? new RaycastHit { normal = groundNormal } : new RaycastHit();
        return hits;
    }
    public static void IgnoreCollision(Collider a, Collider b) => ignored.Add((a, b));
    public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
}

public static class Input
{
    public static Dictionary<string, float> axes = new();
    public static HashSet<string> held = new(), released = new();
    /// <summary>
    /// An axis or button never set reads as 0 or false here, while Unity throws for names not set
    /// up in its input settings.
    /// </summary>
    public static float GetAxis(string name) => axes.GetValueOrDefault(name);
    public static bool GetButton(string name) => held.Contains(name);
    public static bool GetButtonUp(string name) => released.Contains(name);
}

public static class Time
{
    public static float deltaTime;
}

public record struct NetworkPlayer(int index);
public enum RPCMode { All }
public class RPCAttribute : Attribute { }
public struct NetworkMessageInfo { public double timestamp; }

public static class Network
{
    public static NetworkPlayer player;
    public static double time;
    public static bool isServer;
}

public class NetworkView : Component
{
    public int viewID;
    // Calls the [RPC] method on every copy with this viewID, adding the sender's time if it is taken.
    public void RPC(string name, RPCMode mode, params object[] args)
    {
        NetworkMessageInfo info = new NetworkMessageInfo { timestamp = Network.time };
        foreach (Component script in FindObjectsOfType<NetworkView>().Where(v => v.viewID == viewID).SelectMany(v => v.gameObject.components))
        {
            var method = script.GetType().GetMethod(name);
            if (method != null && method.IsDefined(typeof(RPCAttribute), true))
                method.Invoke(script, method.GetParameters().Length > args.Length ? args.Append(info).ToArray() : args);
        }
    }
}

// Hands its reader, in order, what its writer serialized.
public class BitStream
{
    Queue<object> values = new();
    public bool isWriting;
    public void Serialize(ref Vector3 value) => Carry(ref value);
    public void Serialize(ref Quaternion value) => Carry(ref value);
    void Carry<T>(ref T value)
    {
        if (isWriting) values.Enqueue(value);
        else value = (T)values.Dequeue();
    }
}

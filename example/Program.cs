// Plays the engine's part: runs the scene's frames with scripted input and carries its network messages.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

(Time.deltaTime, Network.isServer, Physics.groundNormal) = (0.02f, true, Vector3.up);
GameObject laser = Scene.Laser();
// Both players take the default viewID 1, so an RPC from either reaches both; runner belongs to
// Network.player and copy to player 1.
Runner runner = Scene.Player(Network.player, laser), copy = Scene.Player(new NetworkPlayer(1), laser);
PrimaryWeapon weapon = new GameObject().AddComponent<PrimaryWeapon>();
// As the runner's child, the weapon's pose is computed from the runner's each time it is read.
weapon.transform.parent = runner.transform;
weapon.laserPrefab = laser.GetComponent<Rigidbody>();
interpolation[] bodies = { Scene.Body(), Scene.Body() };
// Each Frame adds velocity × 0.02 to this body, which is (0.02, 0, 0.04) for this velocity; the
// copy gets no velocity, only Sync.
bodies[0].GetComponent<Rigidbody>().velocity = new Vector3(1, 0, 2);
// Holds the last printed barrier line and starts empty, so frame 0 always prints and later frames
// print only on a change.
string barriers = "";

// There are 201 frames, 0 to 200 inclusive, so Network.time runs from 0.00 to 4.00.
for (int frame = 0; frame <= 200; frame = frame + 1)
{
    Network.time = frame * 0.02;
    Input.axes["Vertical"] = 1;
    Input.axes["Horizontal"] = frame < 100 ? 0.2f : 0;
    // Buttons are re-added each frame, so each counts only in the frames listed below.
    Input.held.Clear();
    Input.released.Clear();
    if (frame == 60) Input.held.Add("Jump");
    if (frame >= 75 && frame < 100) Input.held.Add("Fire2");
    if (frame == 125) Input.released.Add("Fire1");
    Frame();
    // This runs after Frame, so the laser it fires already exists when this frame prints the
    // lasers.
    if (frame == 130) weapon.Fire();
    // Every fifth frame, each 0.1 s, the owners' state passes to the copies, stamped with the
    // current time.
    if (frame % 5 == 0)
    {
        Scene.Sync(runner, copy, Network.time);
        Scene.Sync(bodies[0], bodies[1], Network.time);
    }
    string t = $"t={Network.time:F2}", now = $"barrier {runner.GetComponent<Barrier>().status}/{copy.GetComponent<Barrier>().status}";
    if (frame == 60) Console.WriteLine($"{t} Jump pressed");
    // Every Rigidbody past the first five is a laser.
    if (frame == 125 || frame == 130) Console.WriteLine($"{t} lasers at {string.Join(" ", Object.FindObjectsOfType<Rigidbody>().Skip(5).Select(l => l.velocity))}");
    if (now != barriers) Console.WriteLine($"{t} {now}");
    barriers = now;
    if (frame % 25 == 0) Console.WriteLine($"{t} owner {Pose(runner)}\n{t} copy {Pose(copy)}\n{t} body at {bodies[0].transform.position}, its copy at {bodies[1].transform.position}");
}

// A player centred at y=1 has its capsule bottom on the ground, so height reads 0.00 while
// grounded.
static string Pose(Runner r) => $"at {r.transform.position} heading {r.transform.rotation.eulerAngles.y:F0} moving {r.isMoving} height {r.transform.position.y - 1:F2}";

// One frame in the engine's order; a capsule that reaches the ground, y = 0, rests on it.
static void Frame()
{
    Send("FixedUpdate");
    foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
    {
        rb.position = rb.position + rb.velocity * Time.deltaTime;
        CapsuleCollider capsule = rb.GetComponent<CapsuleCollider>();
        if (capsule != null && capsule.bounds.min.y <= 0.01f)
        {
            // This lifts the bottom to exactly y=0: a centre at 0.95 has min.y -0.05 and rises to
            // 1.00.
            rb.position = rb.position - new Vector3(0, capsule.bounds.min.y, 0);
            Collision contact = new Collision { contacts = new[] { new ContactPoint { point = capsule.bounds.min } } };
            // Only Runners receive the contact; Frame itself leaves the velocity as it was.
            rb.GetComponent<Runner>()?.OnCollisionStay(contact);
        }
    }
    Send("Update");
}

// Reflection reaches only scripts with a public method of that name, and the object list is taken
// when Send is called.
static void Send(string message) => Array.ForEach(Object.FindObjectsOfType<MonoBehaviour>(), script => Scene.Call(script, message));

// The engine's part, shared with the tests.
public static class Scene
{
    public static GameObject Laser() => new GameObject().AddComponent<Rigidbody>().gameObject.AddComponent<CapsuleCollider>().gameObject;

    public static interpolation Body() => new GameObject().AddComponent<Rigidbody>().gameObject.AddComponent<interpolation>();

    // On the ground; the copies of one player share a viewID.
    public static Runner Player(NetworkPlayer owner, GameObject laser, int viewID = 1, bool isBot = false)
    {
        GameObject player = new GameObject();
        player.transform.position = new Vector3(0, 1, 0);
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<NetworkView>().viewID = viewID;
        // Barrier is added before Runner, so in each Update pass it reads barrierButton before
        // this frame's Runner.Update runs.
        player.AddComponent<Barrier>();
        Runner r = player.AddComponent<Runner>();
        r.laserPrefab = laser;
        r.SetOwner(owner, isBot);
        return r;
    }

    public static void Call(Object script, string message, params object[] args) => script.GetType().GetMethod(message)?.Invoke(script, args);

    // The owner writes its state and the copy reads it.
    public static void Sync(MonoBehaviour owner, MonoBehaviour copy, double timestamp)
    {
        BitStream stream = new BitStream { isWriting = true };
        NetworkMessageInfo info = new NetworkMessageInfo { timestamp = timestamp };
        Call(owner, "OnSerializeNetworkView", stream, info);
        stream.isWriting = false;
        // The copy reads the queue the owner just filled, in writing order, with the same
        // timestamp.
        Call(copy, "OnSerializeNetworkView", stream, info);
    }
}

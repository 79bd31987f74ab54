/*
 * xUnit tests check Runner, PrimaryWeapon, interpolation and Barrier one job at a time, setting
 * Network.time and Input by hand and calling script methods directly rather than running frames.
 * Copies builds an owner and copy under a fresh viewID, so RPCs reach only that pair. Step sets
 * the clock, runs one FixedUpdate and returns the velocity. The engine's state is static and the
 * scene keeps every earlier test's objects, so the constructor resets it and counts are taken
 * relative to the scene.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One class: the tests share the engine's clock and input.
public class JobTests
{
    /// <summary>
    /// It is static so viewIDs stay unique across test instances, whose players all remain in the
    /// shared scene.
    /// </summary>
    static int lastViewID;
    GameObject laser = Scene.Laser();

    public JobTests()
    {
        (Network.time, Network.isServer, Time.deltaTime, Physics.groundNormal) = (10, true, 0.02f, Vector3.up);
        Input.held.Clear();
        Input.released.Clear();
    }

    (Runner owner, Runner copy) Copies(bool isBot = false)
    {
        lastViewID = lastViewID + 1;
        return (Scene.Player(Network.player, laser, lastViewID, isBot), Scene.Player(new NetworkPlayer(1), laser, lastViewID));
    }

    // The capsule's lower sphere is centred 0.5 below its centre.
    static void Touch(Runner r, float below = 1) => r.OnCollisionStay(new Collision { contacts = new[] { new ContactPoint { point = r.transform.position + Vector3.down * below } } });

    static Vector3 Step(Runner r, double time)
    {
        Network.time = time;
        r.FixedUpdate();
        return r.GetComponent<Rigidbody>().velocity;
    }

    [Fact]
    public void Job1_SetUpAndOwnership()
    {
        // Each runner comes from a different pair, and only the owner is expected to take the
        // axis.
        Runner owner = Copies().owner, other = Copies().copy, bot = Copies(true).owner;
        Input.axes["Horizontal"] = 1;
        foreach (Runner r in new[] { owner, other, bot }) r.Update();
        Assert.Equal("1 0 0 False True", $"{owner.horizontalInput} {other.horizontalInput} {bot.horizontalInput} {owner.GetComponent<Rigidbody>().useGravity} {owner.GetComponent<Rigidbody>().freezeRotation}");
    }

    [Fact]
    public void Job2_InputSentToEveryCopy()
    {
        var (owner, copy) = Copies();
        Touch(owner);
        Touch(copy);
        // Bodies are counted first because earlier tests' bodies stay in the scene; the two
        // Updates are expected to add exactly two.
        int bodies = Object.FindObjectsOfType<Rigidbody>().Length;
        Input.axes["Horizontal"] = 0.5f;
        Input.held.UnionWith(new[] { "Jump", "Fire2" });
        Input.released.Add("Fire1");
        owner.Update();
        copy.Update();
        Assert.Equal($"True 1 {bodies + 2} 16", $"{copy.isMoving} {copy.barrierButton} {Object.FindObjectsOfType<Rigidbody>().Length} {Step(copy, 10).y:F0}");
        Input.axes["Horizontal"] = 0.1f;
        owner.Update();
        copy.Update();
        Assert.False(copy.isMoving);
    }

    [Fact]
    public void Job3_RunningOnTheGround()
    {
        var (grounded, airborne) = Copies();
        grounded.ClientMovementInput(1, 1);
        airborne.ClientMovementInput(0, 1);
        Touch(grounded);
        // Touched 0.4 below its centre, above the lower sphere's centre, this runner is expected
        // only to fall at 16.
        Touch(airborne, 0.4f);
        Assert.Equal($"{Quaternion.AngleAxis(16, Vector3.up) * new Vector3(0, 0, 16)} (0.00, -16.00, 0.00)", $"{Step(grounded, 10)} {Step(airborne, 10)}");
        // The ground normal is tilted toward +z; one step is expected to turn up only partway, to
        // (0, 0.98, 0.18).
        Physics.groundNormal = new Vector3(0, 0.6f, 0.8f);
        Step(airborne, 10);
        Assert.Equal("(0.00, 0.98, 0.18)", (airborne.transform.rotation * Vector3.up).ToString());
    }

    [Fact]
    public void Job4_TimedJump()
    {
        var (owner, copy) = Copies();
        var (client, clientCopy) = Copies();
        foreach (Runner r in new[] { owner, copy, client, clientCopy })
        {
            Touch(r);
            // Each runner gets StartJump twice, from its own RPC and its pair's, stamped 10 when
            // it takes the sender's info.
            r.GetComponent<NetworkView>().RPC("StartJump", RPCMode.All, 1);
        }
        // On the server, a jump stamped 10 is expected to rise at 10.24 and fall at 10.25.
        Assert.Equal("16 -16", $"{Step(owner, 10.24).y:F0} {Step(owner, 10.25).y:F0}");
        Network.isServer = false;
        Step(client, 10.25);
        owner.StartJump(1, new NetworkMessageInfo { timestamp = 10 });
        Assert.Equal("0 16 -16", $"{Step(copy, 10.1).y:F0} {Step(clientCopy, 10.1).y:F0} {Step(owner, 10.1).y:F0}");
    }

    [Fact]
    public void Job5And7_RunnerAndWeaponFireLasers()
    {
        Runner r = Copies().owner;
        PrimaryWeapon weapon = Scene.Laser().AddComponent<PrimaryWeapon>();
        weapon.transform.parent = r.transform;
        weapon.laserPrefab = laser.GetComponent<Rigidbody>();
        // A second capsule sits on the weapon's object; only the runner's own shots are expected
        // to ignore it.
        Collider child = weapon.gameObject.AddComponent<CapsuleCollider>();
        r.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
        foreach (Action fire in new Action[] { r.FirePrimary, weapon.Fire })
        {
            foreach (float speed in new[] { 10, -10 })
            {
                r.GetComponent<Rigidbody>().velocity = new Vector3(speed, 0, 0);
                fire();
                // The newest Collider is last, since the scene keeps creation order.
                Collider shot = Object.FindObjectsOfType<Collider>().Last();
                // Shot speed is 50 plus the runner's speed when that speed is forward: 10 gives
                // 60, and -10 gives 50.
                Assert.Equal($"({Math.Max(50, 50 + speed)}.00, 0.00, 0.00) True {fire == r.FirePrimary}",
                    $"{shot.GetComponent<Rigidbody>().velocity} {Physics.GetIgnoreCollision(r.GetComponent<Collider>(), shot)} {Physics.GetIgnoreCollision(child, shot)}");
            }
        }
    }

    [Fact]
    public void Job6_PlayerStateSync()
    {
        var (owner, still) = Copies();
        Runner moving = Copies().copy;
        moving.verticalInput = 1;
        moving.Update();
        owner.transform.position = new Vector3(10, 1, 0);
        owner.transform.rotation = Quaternion.AngleAxis(30, Vector3.up);
        Scene.Sync(owner, still, 9.5);
        Scene.Sync(owner, moving, 9.5);
        // The pose is copied exactly, and transitTime 0.5 is Network.time 10 minus the 9.5
        // timestamp.
        Assert.Equal("(10.00, 1.00, 0.00) 30 0.5 (9.00, 1.00, 0.00)", $"{still.transform.position} {still.transform.rotation.eulerAngles.y:F0} {still.transitTime} {moving.transform.position}");
    }

    [Fact]
    public void Job8_SmoothedNetworkedBody()
    {
        interpolation owner = Scene.Body(), copy = Scene.Body();
        Func<double, string> placed = time =>
        {
            Network.time = time;
            copy.Update();
            return $"{copy.transform.position.x:F1}";
        };
        Assert.Equal("0.0", placed(10));
        owner.GetComponent<Rigidbody>().velocity = new Vector3(1, 0, 0);
        // This sends 25 states at times 1 to 25, each with x equal to its time.
        for (int x = 1; x <= 25; x = x + 1)
        {
            owner.transform.position = new Vector3(x, 0, 0);
            Scene.Sync(owner, copy, x);
        }
        // Before the oldest of 20 held, between two, past the newest, past the limit.
        Assert.Equal("6.0 23.5 25.3 25.3", string.Join(" ", new[] { 0, 23.6, 25.4, 26 }.Select(placed)));
    }

    [Fact]
    public void Job9_Barrier()
    {
        var (owner, copy) = Copies();
        Barrier[] barriers = { owner.GetComponent<Barrier>(), copy.GetComponent<Barrier>() };
        // This sets the time and Fire2, updates the owner's Runner, then both barriers; Distinct
        // shows a single status while the copies agree.
        Func<double, bool, string> step = (time, held) =>
        {
            Network.time = time;
            Input.held.Clear();
            if (held) Input.held.Add("Fire2");
            owner.Update();
            Array.ForEach(barriers, b => b.Update());
            return string.Join("/", barriers.Select(b => b.status).Distinct());
        };
        // Pressed at 10 and released at 10.5, the countdown from 10.5 ends at 11.5; pressed again
        // at 11.6, the barrier stays started at 13.5 and finishes at 13.6.
        Assert.Equal("started finished countdown countdown inactive started started finished",
            string.Join(" ", step(10, true), step(10.5, false), step(10.5, true), step(11.4, true), step(11.5, true), step(11.6, true), step(13.5, true), step(13.6, true)));
    }
}

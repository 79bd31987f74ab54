/*
 * Drives a networked character. The owning, non-bot copy reads input each frame and broadcasts
 * changes by RPC to all copies, which store them. FixedUpdate on every copy then turns the body,
 * tilts it to the ground and sets its velocity from those stored inputs, timing jumps against
 * network time. Collision callbacks set a grounded flag that FixedUpdate consumes and clears each
 * step. OnSerializeNetworkView sends the pose and snaps or blends receivers toward it.
 */
using UnityEngine;

[System.Serializable]
public class Runner : MonoBehaviour
{
    NetworkPlayer owner;
    /// <summary>
    /// Set only by SetOwner, for the local player's non-bot copy. It gates all input reading and
    /// RPC sending in Update.
    /// </summary>
    bool getUserInput;
    /// <summary>
    /// Set by collision contacts and cleared after each grounded FixedUpdate step, so contact must
    /// renew it every physics step.
    /// </summary>
    bool isGrounded;
    public bool isMoving;
    Vector3 moveDirection = Vector3.zero;
    public float moveSpeed = 800.0f;
    public float turnSpeed = 800.0f;
    public float jumpSpeed = 800.0f;
    public float gravity = 800.0f;
    public float turbo;
    float moveY;
    float moveZ;
    public int jumpButton;
    int lastJumpButton;
    int isJumping;
    /// <summary>
    /// Seconds of upward push per jump, measured from the sender's RPC timestamp against
    /// Network.time.
    /// </summary>
    float maxJumpTime = 0.250f;
    float jumpBeginTime;
    public int barrierButton;
    int lastBarrierButton;
    public float horizontalInput;
    public float verticalInput;
    float lastHorizontalInput;
    float lastVerticalInput;
    CapsuleCollider capsule;
    Vector3 groundVelocity;
    public GameObject laserPrefab;
    public float laserSpeed = 50;
    public double transitTime;
    /// <summary>
    /// Rotation is frozen and gravity is off because FixedUpdate applies its own rotation and
    /// downward speed.
    /// </summary>
    public virtual void Awake()
    {
        GetComponent<Rigidbody>().freezeRotation = true;
        GetComponent<Rigidbody>().useGravity = false;
        capsule = (CapsuleCollider)GetComponent(typeof(CapsuleCollider));
    }
    /// <summary>
    /// Also hands the owner to the Barrier component. The return value is always true.
    /// </summary>
    public virtual bool SetOwner(NetworkPlayer player, bool isBot)
    {
        owner = player;
        if ((owner == Network.player && isBot == false))
        {
            getUserInput = true;
        }
        ((Barrier)GetComponent(typeof(Barrier))).SetOwner(owner, isBot);
        return true;
    }
    public virtual void Update()
    {
        if (getUserInput)
        {
            // The previous values are kept so that only changes are broadcast below.
            lastHorizontalInput = horizontalInput;
            lastVerticalInput = verticalInput;
            lastJumpButton = jumpButton;
            lastBarrierButton = barrierButton;
            horizontalInput = Input.GetAxis("Horizontal");
            verticalInput = Input.GetAxis("Vertical");
            if (Input.GetButton("Jump"))
            {
                jumpButton = 1;
            }
            else
            {
                jumpButton = 0;
            }
            if (Input.GetButton("Fire2"))
            {
                barrierButton = 1;
            }
            else
            {
                barrierButton = 0;
            }
            // Fires once per release of the button, not while it is held.
            if (Input.GetButtonUp("Fire1"))
            {
                GetComponent<NetworkView>().RPC("FirePrimary", RPCMode.All);
            }
            // This is only a local precheck. StartJump rechecks against each copy's own state.
            if (((jumpButton != 0) 
                        && ((isJumping == 0) && isGrounded)))
            {
                GetComponent<NetworkView>().RPC("StartJump", RPCMode.All, jumpButton);
            }
            // Comparing with the last frame sends one RPC on press and one on release.
            if ((barrierButton != lastBarrierButton))
            {
                GetComponent<NetworkView>().RPC("ClientBarrierInput", RPCMode.All, barrierButton);
            }
            // Movement is sent only when an axis changes. Remote copies keep the last received
            // values between RPCs.
            if (((lastHorizontalInput != horizontalInput) 
                        || (lastVerticalInput != verticalInput)))
            {
                GetComponent<NetworkView>().RPC("ClientMovementInput", RPCMode.All, horizontalInput, verticalInput);
            }
        }
        // Runs on every copy, from local or received input, with a 0.1 dead zone.
        // OnSerializeNetworkView uses the result to choose snapping or blending.
        if (((Mathf.Abs(horizontalInput) > 0.1f) 
                    || (Mathf.Abs(verticalInput) > 0.1f)))
        {
            isMoving = true;
        }
        else
        {
            isMoving = false;
        }
    }
    [RPC]
    public virtual void ClientMovementInput(float h, float v)
    {
        horizontalInput = h;
        verticalInput = v;
    }
    [RPC]
    public virtual void StartJump(int jumpKeyPressed, NetworkMessageInfo info)
    {
        if (((jumpKeyPressed != 0) 
                    && ((isJumping == 0) && isGrounded)))
        {
            isJumping = 1;
            // The timestamp is the send time, so the jump window starts when the owner sent it,
            // not when it arrived.
            jumpBeginTime = ((float)(info.timestamp));
        }
    }
    [RPC]
    public virtual void StopJump()
    {
        isJumping = 0;
        jumpBeginTime = 0;
    }
    [RPC]
    public virtual void ClientBarrierInput(int b)
    {
        barrierButton = b;
    }
    [RPC]
    public virtual void FirePrimary()
    {
        // Same launch rule as PrimaryWeapon, but the laser ignores every collider in this object's
        // children.
        GameObject laserInstance = (GameObject)Instantiate(laserPrefab, transform.position, transform.rotation);
        Vector3 fireVector = new Vector3(0, 0, laserSpeed);
        Vector3 velocity = transform.InverseTransformDirection(transform.root.GetComponent<Rigidbody>().velocity);
        Vector3 combinedVelocity = new Vector3(0, 0, fireVector.z);
        if ((velocity.z > 0))
        {
            combinedVelocity = new Vector3(0, 0, (fireVector.z + velocity.z));
        }
        laserInstance.GetComponent<Rigidbody>().AddForce((transform.forward * combinedVelocity.z), ForceMode.VelocityChange);
        Component[] colliders = GetComponentsInChildren(typeof(Collider));
        for (int i = 0; (i < colliders.Length); i = (i + 1))
        {
            Physics.IgnoreCollision((Collider)colliders[i], laserInstance.GetComponent<Collider>());
        }
    }
    public virtual void FixedUpdate()
    {
        // For example, an axis value of 0.5 times 800 turns 400 degrees per second.
        float turnAmount = (horizontalInput * turnSpeed);
        transform.Rotate(0, (turnAmount * Time.deltaTime), 0);
        RaycastHit hit = new RaycastHit();
        Physics.Raycast(transform.position, Vector3.down, out hit);
        Vector3 normal = hit.normal;
        Quaternion slopeRotation = Quaternion.FromToRotation(Vector3.up, normal);
        Quaternion targetRotation = (slopeRotation * Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up));
        // Keeps the yaw, tilts up to the slope normal, and moves 20% of the remaining way each
        // step.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.2f);
        turbo = 1;
        // Default is falling; at a 0.02 s step that is 800 × 0.02 = 16.
        moveY = -(gravity * Time.deltaTime);
        // Forward speed is read only when grounded. While airborne, moveZ keeps its last value, so
        // momentum carries through a jump.
        if (isGrounded)
        {
            moveZ = (((verticalInput * moveSpeed) * turbo) * Time.deltaTime);
            moveY = 0;
            isGrounded = false;
        }
        if ((isJumping != 0))
        {
            // With a begin time of 10.0, the push continues at 10.2 and stops at 10.3.
            if ((jumpBeginTime > (Network.time - maxJumpTime)))
            {
                moveY = (jumpSpeed * Time.deltaTime);
            }
            else
            {
                // The server broadcasts the stop; a client ends its own jump locally.
                if (Network.isServer)
                {
                    GetComponent<NetworkView>().RPC("StopJump", RPCMode.All);
                }
                else
                {
                    StopJump();
                }
            }
        }
        moveDirection = new Vector3(0, moveY, moveZ);
        // Zeroing first makes the resulting velocity exactly moveDirection in the body's local
        // frame each step.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().AddRelativeForce(moveDirection, ForceMode.VelocityChange);
    }
    public virtual void TrackGrounded(Collision col)
    {
        // Contacts below the centre of the capsule's lower hemisphere count as ground. With a
        // bounds minimum of 0 and a radius of 0.5, contacts must lie below 0.5.
        float minYheight = (capsule.bounds.min.y + capsule.radius);
        foreach (ContactPoint contact in col.contacts)
        {
            if ((contact.point.y < minYheight))
            {
                isGrounded = true;
            }
        }
    }
    public virtual void OnCollisionStay(Collision col)
    {
        TrackGrounded(col);
    }
    public virtual void OnCollisionEnter(Collision col)
    {
        TrackGrounded(col);
    }
    public virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        // Age of this message, in seconds.
        transitTime = (Network.time - info.timestamp);
        if (stream.isWriting)
        {
            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
        }
        else
        {
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            // While moving or jumping, the receiver moves 90% of the way to the sent pose. When
            // still, it snaps exactly.
            if ((isMoving 
                        || (isJumping != 0)))
            {
                transform.position = Vector3.Lerp(transform.position, pos, 0.9f);
                transform.rotation = Quaternion.Lerp(transform.rotation, rot, 0.9f);
            }
            else
            {
                transform.position = pos;
                transform.rotation = rot;
            }
        }
    }
}

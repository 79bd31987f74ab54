/*
 * Smooths remote rigidbodies. The sender writes position, velocity and rotation each network tick.
 * Receivers push each snapshot into a 20-slot buffer, newest first, stamped with its send time.
 * Update renders the body 0.1 s in the past, blending the two snapshots around that moment. When
 * no snapshot is that new, it projects from the newest along its velocity for under 0.5 s.
 */
using UnityEngine;

[System.Serializable]
public class State
{
    public float timestamp;
    public Vector3 position;
    public Vector3 velocity;
    public Quaternion rotation;
}
[System.Serializable]
public class interpolation : MonoBehaviour
{
    /// <summary>
    /// This render delay makes a newer snapshot usually available to blend toward.
    /// </summary>
    float interpolationBackTime = 0.1f;
    /// <summary>
    /// Past this many seconds beyond the newest snapshot, Update leaves the body unchanged.
    /// </summary>
    float extrapolationLimit = 0.5f;
    /// <summary>
    /// Count of filled slots, capped at the buffer length. Reads beyond it would hit null entries.
    /// </summary>
    int timestampCount;
    State[] bufferedState = new State[20];
    public virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            Vector3 pos = GetComponent<Rigidbody>().position;
            Vector3 velocity = GetComponent<Rigidbody>().velocity;
            Quaternion rot = GetComponent<Rigidbody>().rotation;
            stream.Serialize(ref pos);
            stream.Serialize(ref velocity);
            stream.Serialize(ref rot);
        }
        else
        {
            Vector3 pos = Vector3.zero;
            Vector3 velocity = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            stream.Serialize(ref pos);
            stream.Serialize(ref velocity);
            stream.Serialize(ref rot);
            // The shift runs from the end down so each slot is copied before it is overwritten.
            // The oldest snapshot drops off.
            for (int i = bufferedState.Length - 1; (i >= 1); i = (i - 1))
            {
                bufferedState[i] = bufferedState[(i - 1)];
            }
            State state = new State();
            state.timestamp = ((float)(info.timestamp));
            state.position = pos;
            state.velocity = velocity;
            state.rotation = rot;
            bufferedState[0] = state;
            // After 25 packets, this is 20.
            timestampCount = Mathf.Min((timestampCount + 1), bufferedState.Length);
        }
    }
    public virtual void Update()
    {
        float interpolationTime = ((float)((Network.time - interpolationBackTime)));
        // Nothing received yet, as on the owner's side.
        if ((timestampCount == 0))
        {
            return;
        }
        // A snapshot newer than the render time means the render time falls inside the buffer, so
        // blending applies.
        if ((bufferedState[0].timestamp > interpolationTime))
        {
            // The newest state at or before interpolationTime, or the oldest held, and the one after it.
            State rhs = bufferedState[0];
            State lhs = rhs;
            for (int i = 1; ((i < timestampCount) && (lhs.timestamp > interpolationTime)); i = (i + 1))
            {
                rhs = bufferedState[(i - 1)];
                lhs = bufferedState[i];
            }
            // Lerp and Slerp clamp t: before the oldest state, the body stays at it.
            float t = ((interpolationTime - lhs.timestamp) / (rhs.timestamp - lhs.timestamp));
            GetComponent<Rigidbody>().position = Vector3.Lerp(lhs.position, rhs.position, t);
            GetComponent<Rigidbody>().rotation = Quaternion.Slerp(lhs.rotation, rhs.rotation, t);
        }
        else
        {
            State latest = bufferedState[0];
            // With the latest snapshot at 2.0 and a render time of 2.3, the body is placed 0.3 s
            // along its velocity.
            float extrapolationLength = (interpolationTime - latest.timestamp);
            if ((extrapolationLength < extrapolationLimit))
            {
                GetComponent<Rigidbody>().position = (latest.position + (latest.velocity * extrapolationLength));
                GetComponent<Rigidbody>().rotation = latest.rotation;
                GetComponent<Rigidbody>().velocity = latest.velocity;
            }
        }
    }
}

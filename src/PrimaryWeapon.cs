/*
 * Spawns a laser at this transform and launches it forward at laserSpeed plus the root body's
 * forward speed, so shots keep pace with a moving shooter and pass through its collider.
 */
using UnityEngine;

[System.Serializable]
public class PrimaryWeapon : MonoBehaviour
{
    public Rigidbody laserPrefab;
    public float laserSpeed = 50;
    public virtual void Fire()
    {
        Rigidbody laserInstance = (Rigidbody)Instantiate(laserPrefab, transform.position, transform.rotation);
        Vector3 fireVector = new Vector3(0, 0, laserSpeed);
        Vector3 velocity = transform.InverseTransformDirection(transform.root.GetComponent<Rigidbody>().velocity);
        Vector3 combinedVelocity = new Vector3(0, 0, fireVector.z);
        // Moving backward adds nothing: at local z = -5, the shot still leaves at 50.
        if ((velocity.z > 0))
        {
            combinedVelocity = new Vector3(0, 0, (fireVector.z + velocity.z));
        }
        laserInstance.AddForce((transform.forward * combinedVelocity.z), ForceMode.VelocityChange);
        Physics.IgnoreCollision(transform.root.GetComponent<Collider>(), laserInstance.GetComponent<Collider>());
    }
}

/*
 * Spins its object each frame at speed degrees per second around its local X, then Y, then Z axes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Rotator : MonoBehaviour
{
    public Vector3 speed;

    void Update()
    {
        Quaternion rot = transform.localRotation;

        rot *= Quaternion.AngleAxis(Time.deltaTime * speed.x, Vector3.right);
        rot *= Quaternion.AngleAxis(Time.deltaTime * speed.y, Vector3.up);
        rot *= Quaternion.AngleAxis(Time.deltaTime * speed.z, Vector3.forward);

        transform.localRotation = rot;
    }
}

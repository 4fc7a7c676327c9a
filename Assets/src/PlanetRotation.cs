/*
 * Spins the object about its own up axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class PlanetRotation : MonoBehaviour
{
    public float rotationSpeed = 1f;
    void Start()
    {

    }

    void Update()
    {
        transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotationSpeed);
    }
}

/*
 * Each frame rotates the object's position around its parent's position about the Y axis, at orbit
 * degrees per second, by turning the offset from the pivot.
 */
using UnityEngine;

public class Orbit : MonoBehaviour
{
    public float orbit = 1f;
    void Start()
    {

    }
    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion angle)
    {
        return angle * (point - pivot) + pivot;
    }
    void Update()
    {
        transform.position = RotatePointAroundPivot(transform.position, transform.parent.position, Quaternion.Euler(0 ,orbit * Time.deltaTime, 0));

    }
}

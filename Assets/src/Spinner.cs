using UnityEngine;

public class Spinner : MonoBehaviour
{
    RectTransform rectComponent;
    float rotateSpeed = 200f;

    // Use this for initialization
    void Start()
    {
        rectComponent = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // The spinner turns at twice rotateSpeed, which is 400 degrees per second regardless of
        // frame rate.
        rectComponent.Rotate(0f, 0f, rotateSpeed * Time.deltaTime * 2);
    }
}

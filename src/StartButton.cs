using UnityEngine;

public class StartButton : MonoBehaviour
{
    // The object that holds CheckTouches.
    public GameObject Finger;

    /// <summary>
    /// Puts the finger at this start point's x and y.
    /// </summary>
    public void SetFingerInStartPoint()
    {
        Finger.transform.position = new Vector3(transform.position.x, transform.position.y, Finger.transform.position.z);
    }
}

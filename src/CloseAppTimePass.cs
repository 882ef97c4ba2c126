/*
 * Quits the application once MaxTime seconds pass with no touch registered.
 */
using UnityEngine;

public class CloseAppTimePass : MonoBehaviour
{
    private float previousTime, currentTime;
    public float MaxTime = 180;

    void Update()
    {
        currentTime = Time.time;
        if (Input.touchCount > 0) { previousTime = Time.time; }
        if (currentTime - previousTime > MaxTime) { Application.Quit(); }
    }

}

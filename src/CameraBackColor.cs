/*
 * Whenever it is enabled, paints the object named Camera's background with CameraColor.
 */
using UnityEngine;

public class CameraBackColor : MonoBehaviour
{
    public Color CameraColor;
    void OnEnable()
    {
        var cam = GameObject.Find("Camera").GetComponent<Camera>();
        cam.backgroundColor = CameraColor;
    }
}

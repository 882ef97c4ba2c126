using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the lives left on its Text when enabled and after every loss.
/// </summary>
public class LivesText : MonoBehaviour
{
    void OnEnable()
    {
        EventManager.OnLooseLivesRefresh += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        EventManager.OnLooseLivesRefresh -= Refresh;
    }

    void Refresh()
    {
        GetComponent<Text>().text = "" + (GV.Lives - GV.Deaths);
    }
}

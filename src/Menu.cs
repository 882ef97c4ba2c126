using UnityEngine;

/// <summary>
/// Raises goToMenu at start, so the game opens on level select, and when the Menu button is pressed.
/// </summary>
public class Menu : MonoBehaviour
{
    public delegate void Action();
    public static event Action goToMenu;

    void Start()
    {
        GoToMenu();
    }

    public void GoToMenu()
    {
        goToMenu();
    }
}

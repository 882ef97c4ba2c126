// Stand-in for the engine's UI module (UnityEngine.UI): the Text, Image and Button components, with
// the state the scripts set; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

// Stand-in for Unity's UI library (UnityEngine.UI): Image and Text hold only what the plugin sets.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public bool preserveAspect;
        public bool raycastTarget = true;
    }

    public class Text : Component
    {
        public string text = "";
        public int fontSize = 14;
    }
}

// Stand-in for the Unity UI Extensions library (UnityEngine.UI.Extensions): text that shows icons in place of tokens.
namespace UnityEngine.UI.Extensions
{
    // A Text whose "<quad name=... />" tags are drawn as sprites, placed by offset and scale; here nothing is drawn.
    public class TextWithIcons : Text
    {
        public Vector2 imageOffset = Vector2.zero;

        public float ImageScalingFactor = 1f;
    }
}

// Stand-in for the BlendModes asset (BlendModes): the blend-mode effect component; nothing is rendered here.
using UnityEngine;

namespace BlendModes
{
    public enum BlendMode
    {
        Normal,
        Darken,
        Multiply,
        ColorBurn,
        LinearBurn,
        Lighten,
        Screen,
        ColorDodge,
        LinearDodge,
        Overlay,
        SoftLight,
        HardLight,
        Difference,
        Exclusion
    }

    public enum RenderMode
    {
        Grab,
        UnifiedGrab,
        Texture,
        Framebuffer
    }

    public class BlendModeEffect : MonoBehaviour
    {
        public BlendMode BlendMode { get; private set; }
        public RenderMode RenderMode { get; private set; }

        public void SetBlendMode(BlendMode blendMode, RenderMode renderMode = RenderMode.Grab)
        {
            BlendMode = blendMode;
            RenderMode = renderMode;
        }
    }
}

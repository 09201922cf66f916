// Stand-in for the Unity engine's UI layout and effects (UnityEngine.UI): Mask, layout groups, canvas helpers, mesh effects.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; } = Vector2.zero;

        public int constraintCount { get; set; } = 2;
    }

    public class CanvasScaler : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    // Mesh effects change how a graphic is drawn; with no drawing they are only switched on and off.
    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
    }

    public class Outline : Shadow
    {
    }

    public class Gradient : BaseMeshEffect
    {
    }
}

namespace UnityEngine
{
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public int horizontal
        {
            get { return left + right; }
        }
    }
}

// Stand-in for the Unity engine's rendering components (UnityEngine): renderers, mesh filter, canvas parts and camera.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Renderers, canvas parts and the camera in this stub only store the values set on them;
    /// nothing is drawn or projected.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] _materials = new Material[1];

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        // One material list serves both: there is no per-renderer copy to make when nothing is drawn.
        public Material material
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { _materials = new[] { value }; }
        }

        public Material sharedMaterial
        {
            get { return material; }
            set { material = value; }
        }

        public Material[] materials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// Unlike Unity, whose mesh getter duplicates the shared mesh on first read and creates one
        /// if none is set, this getter returns whatever was assigned, or null.
        /// </summary>
        public Mesh mesh { get; set; }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public bool overrideSorting { get; set; }

        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        private float _alpha = 1f;

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera camera in allCameras)
                {
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // Every enabled camera on an active object.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled)
                    {
                        cameras.Add(camera);
                    }
                }
                return cameras.ToArray();
            }
        }

        public RenderTexture targetTexture { get; set; }

        // The UI sits on a screen-space canvas whose world units are screen pixels, so a point maps to itself.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }

        // Nothing is drawn here.
        public void Render()
        {
        }
    }
}

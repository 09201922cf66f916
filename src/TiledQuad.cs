using UnityEngine;

/// <summary>
/// Class TiledQuad.
/// Implements the <see cref="UnityEngine.MonoBehaviour" />
/// </summary>
/// <seealso cref="UnityEngine.MonoBehaviour" />
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class TiledQuad : MonoBehaviour
{
    /// <summary>
    /// The material size
    /// </summary>
    [SerializeField]
    public Vector2 _materialSize = new Vector2(1, 1);

    /// <summary>
    /// The color of this mesh
    /// </summary>
    [SerializeField]
    private Color _color = Color.white;

    /// <summary>
    /// _mesh
    /// </summary>
    private Mesh _mesh;

    /// <summary>
    /// Color for the mesh faces
    /// </summary>
    /// <value>The color.</value>
    public Color color
    {
        get
        {
            return _color;
        }

        set
        {
            _color = value;
            SetColor();
        }
    }

    /// <summary>
    /// Called on awake
    /// </summary>
    private void Awake()
    {
        _mesh = new Mesh();
        _mesh.vertices = new Vector3[]
        {
            new Vector3(-0.5f, -0.5f, 0),
            new Vector3(0.5f, 0.5f, 0),
            new Vector3(0.5f, -0.5f, 0),
            new Vector3(-0.5f, 0.5f, 0)
        };

        // Two triangles share the diagonal from vertex 0 to 1 to make one quad.
        _mesh.triangles = new int[]
        {
            0, 1, 2,
            1, 0, 3
        };

        _mesh.uv = new Vector2[_mesh.vertices.Length];
        SetUVs();

        _mesh.colors = new Color[_mesh.vertices.Length];
        SetColor();

        GetComponent<MeshFilter>().mesh = _mesh;
    }

    /// <summary>
    /// Called every frame
    /// </summary>
    private void Update()
    {
        // hasChanged is cleared here, so other scripts that read it on this transform see false.
        if (this.transform.hasChanged)
        {
            this.transform.hasChanged = false;
            SetUVs();
        }
    }

    /// <summary>
    /// Called on destroy
    /// </summary>
    private void OnDestroy()
    {
        // DestroyImmediate is used in the editor because the script also runs in edit mode.
        if (Application.isEditor)
        {
            DestroyImmediate(_mesh);
        }
        else
        {
            Destroy(_mesh);
        }
    }

    /// <summary>
    /// Scale the mesh
    /// </summary>
    private void SetUVs()
    {
        Vector3 scale = this.transform.localScale;
        // UVs beyond 1 repeat the texture. A scale of 3 with a material size of 1.5 gives 2 tiles.
        Vector2 numMaterials = new Vector2(scale.x / _materialSize.x, scale.y / _materialSize.y);
        Vector2[] uv = _mesh.uv;

        uv[0] = Vector2.zero;
        uv[1] = new Vector2(numMaterials.x, numMaterials.y);
        uv[2] = new Vector2(numMaterials.x, 0);
        uv[3] = new Vector2(0, numMaterials.y);

        _mesh.uv = uv;
    }

    /// <summary>
    /// Sets the color.
    /// </summary>
    private void SetColor()
    {
        if (_mesh == null)
        {
            return;
        }

        // The colors array is copied, changed and set back, because the mesh hands out a copy.
        Color[] colors = _mesh.colors;
        for (int i = 0; i < _mesh.colors.Length; i++)
        {
            colors[i] = _color;
        }

        _mesh.colors = colors;
    }
}

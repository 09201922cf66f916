/*
 * Tints a SpriteRenderer, UI Image or TiledQuad on this object with the colour for the current
 * environment colour slot. It applies the tint at Start and again on each fade-out of the
 * environment overlay. SetBlendMode runs in Awake and on every graphics-quality change, and the
 * handlers are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EnvironmentTint : MonoBehaviour
{
    private SpriteRenderer _spriteRenderer;
    private Image _imageRenderer;
    private Material _defaultMaterial;
    private TiledQuad _tiledQuad;

    [SerializeField] private EnvironmentTintingAsset tintingInfo;
    [SerializeField] private BlendModes.BlendMode blendMode;

    /// <summary>
    /// One colour per environment slot, indexed by GetEnvironmentColorIndex.
    /// </summary>
    [SerializeField] private Color[] _environments = new Color[EnvironmentManager.ENVIRONMENT_COLOR_COUNT_V2];

    private BlendModes.BlendModeEffect _blendModeEffect;

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _imageRenderer = GetComponent<Image>();
        _tiledQuad = GetComponent<TiledQuad>();

        // The sprite's original shared material is kept so SetBlendMode can put it back.
        if( _spriteRenderer != null )
		{
            _defaultMaterial = _spriteRenderer.sharedMaterial;
        }

        SetBlendMode();

        GraphicsSettingsManager.instance.OnQualityChanged += OnQualityChanged;
    }

    // Use this for initialization
    void Start ()
    {
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;
        OnFadedOut();
	}

    private void OnDestroy()
    {
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut -= OnFadedOut;
        GraphicsSettingsManager.instance.OnQualityChanged -= OnQualityChanged;
    }

    public void OnFadedOut()
    {
        // Only the first renderer found is tinted, checked in this order: sprite, then image, then
        // tiled quad.
        if (_spriteRenderer != null)
        {
            _spriteRenderer.color = _environments[Singleton<EnvironmentManager>.instance.GetEnvironmentColorIndex()];
        }
        else if( _imageRenderer != null )
		{
			_imageRenderer.color = _environments[Singleton<EnvironmentManager>.instance.GetEnvironmentColorIndex()];
		}
        else if (_tiledQuad != null)
        {
            _tiledQuad.color = _environments[Singleton<EnvironmentManager>.instance.GetEnvironmentColorIndex()];
        }
    }

    public void OnQualityChanged(int newQuality)
    {
        SetBlendMode();
    }

    private void SetBlendMode()
    {
        bool status = true;

        if ( status )
		{
            // Any BlendModeEffect added earlier is disabled and the sprite's default material is
            // restored.
            if (_blendModeEffect != null)
            {
                _blendModeEffect.enabled = false;
            }

            if (_spriteRenderer != null)
            {
                _spriteRenderer.sharedMaterial = _defaultMaterial;
            }
        }
        else
        {
            if (_blendModeEffect == null)
            {
                _blendModeEffect = gameObject.AddComponent<BlendModes.BlendModeEffect>();
            }

            // - Use Texture blend mode is the better option in terms of performance (Advised)
            // - Use UnifiedGrab blend mode is the better option in terms of queue position
            BlendModes.RenderMode renderMode = BlendModes.RenderMode.UnifiedGrab;

            // iPhone builds use the Framebuffer render mode instead of UnifiedGrab.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                renderMode = BlendModes.RenderMode.Framebuffer;
            }

            _blendModeEffect.enabled = true;

            _blendModeEffect.SetBlendMode(blendMode, renderMode);
        }
    }
}

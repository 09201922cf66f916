/*
 * Sets this object's sprite to the entry for the current environment colour index, once at Start
 * and again on every fade-out of the environment overlay.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentSprite : MonoBehaviour
{
    private SpriteRenderer _spriteRenderer;
    [SerializeField] private Sprite[] _sprites = new Sprite[EnvironmentManager.ENVIRONMENT_COLOR_COUNT_V2];

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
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
    }

    public void OnFadedOut()
    {
        // _sprites needs an entry for each index from 0 to ENVIRONMENT_COLOR_COUNT_V2 - 1.
        _spriteRenderer.sprite = _sprites[Singleton<EnvironmentManager>.instance.GetEnvironmentColorIndex()];
    }
}

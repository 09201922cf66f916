/*
 * Turns a game object, its Animator or its blend mode effect on or off to match the graphics
 * quality level, comparing the level against an inspector threshold. Start subscribes to the
 * quality manager's change event and applies the current level immediately, so the state is right
 * before any change fires. OnDestroy removes the subscription.
 */
using BlendModes;
using UnityEngine;

public class QualitySettingActivator : MonoBehaviour {
    public Comparator compareMode = Comparator.LessOrEqualTo;
    public QualitySetting quality = QualitySetting.Low;

    [SerializeField] private Material defaultMaterial;

    /// <summary>
    /// Defaults to WholeObject, the first enum member.
    /// </summary>
    public Component componentToMonitor = 0;

    BlendMode defaultBlendMode;


    public enum Comparator
	{
		LessOrEqualTo,
        GreaterOrEqualTo
	}
	
	public enum QualitySetting
	{
        Low,
        Medium,
        High
	}

    public enum Component
    {
        WholeObject,
        Animator,
        BlendEffect
    }

    // Use this for initialization
    void Start ()
	{
        if (componentToMonitor == Component.BlendEffect)
        {
            var blendEffect = GetComponent<BlendModeEffect>();
            if (blendEffect != null)
            {
                defaultBlendMode = blendEffect.BlendMode;
            }
        }

        Singleton<GraphicsSettingsManager>.instance.OnQualityChanged += QualitySettingChanged;
        QualitySettingChanged(Singleton<GraphicsSettingsManager>.instance.GetQualityLevel());
    }

	// Update is called once per frame
	void Update()
    {
		
	}

    private void OnDestroy()
    {
        Singleton<GraphicsSettingsManager>.instance.OnQualityChanged -= QualitySettingChanged;
    }

    void QualitySettingChanged(int newLevel)
	{
		// Compare the quality passed in to the quality set in the inspector and determine if the object should be activated or not
		bool doActivate;

        // Quality levels compare by their enum value (Low 0, Medium 1, High 2). With LessOrEqualTo
        // and Medium, level 0 or 1 activates and level 2 deactivates.
        if (compareMode == Comparator.LessOrEqualTo)
        {
            doActivate = (newLevel <= (int)quality);
        }
        else
        {
            doActivate = (newLevel >= (int)quality);
        }

        if (componentToMonitor == Component.WholeObject)
        {
            // The exclusive-or is true only when the current state differs from the wanted one, so
            // SetActive runs only on a real change.
            if (gameObject.activeSelf ^ doActivate)
            {
                gameObject.SetActive(doActivate);
            }
        } else if (componentToMonitor == Component.Animator)
        {
            var animator = GetComponent<Animator>();
            if (animator != null && (animator.enabled ^ doActivate))
            {
                animator.enabled = doActivate;
            }
        } else if (componentToMonitor == Component.BlendEffect)
        {
            var blendEffect = GetComponent<BlendModeEffect>();
            if (blendEffect != null)
            {
                blendEffect.enabled = doActivate;
            }

            var spriteRenderer = GetComponent<SpriteRenderer>();
            // When the effect is switched off, the sprite's material is replaced with the
            // inspector's default material.
            if (spriteRenderer != null && !doActivate)
            {
                spriteRenderer.material = defaultMaterial;
            }
        }
	}
}

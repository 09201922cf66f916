/*
 * Shows perk points waiting to be collected: a countdown to the next spawn, the cached count
 * against the cap, a fill icon, and a collect label. The widget refreshes when enabled and on each
 * spawn event. Update rewrites only the timer, once per whole second, while the cache is not full.
 * Collecting starts a currency animation whose callback redeems the points.
 */
using UnityEngine;
using UnityEngine.UI;

using IdleEngine.Modules;
using IdleEngine.Helpers;
using I2.Loc;

public class FreePerkPointsWidget : MonoBehaviour
{
	[SerializeField]
	private Text timerText;

	[SerializeField]
	private Text walletText;

	[SerializeField]
	private Text collectText;

	public Image perkIcon;

	private int prevTime;
	private int newTime;

    private void OnEnable()
    {
        Singleton<PerkManager>.instance.OnPerkPointSpawn += OnPerkPointSpawn;
        RefreshUI();
    }

    private void OnDisable()
    {
        Singleton<PerkManager>.instance.OnPerkPointSpawn -= OnPerkPointSpawn;
    }

    public void OnPerkPointSpawn(int amount)
    {
        RefreshUI();
    }

    private void Update()
	{
		// The timer is redrawn only when the whole-second value of Time.time changes. While the
		// cache is full, prevTime is not advanced, so the timer updates on the first frame after
		// the cache stops being full.
		newTime = (int)Time.time;
		if (newTime != prevTime)
		{
			if (!Singleton<PerkManager>.instance.IsPerkPointsFull())
			{
			    UpdateTimer();
			    prevTime = newTime;
			}
		}
	}

	private void UpdateTimer()
	{ 
		double remainingSeconds = Singleton<PerkManager>.instance.SecondsUntilNextSpawn();
		timerText.text = StringFormatter.TimeStringForSeconds((int)remainingSeconds);
	}

	private void RefreshUI()
	{
	    if (Singleton<PerkManager>.instance.IsPerkPointsFull())
	    {
	        timerText.text = LocalizationManager.GetTermTranslation("Panels/Shop/PerkPoints/CacheMaxed").ToUpper();
	    }
        else
	    {
		    UpdateTimer();
	    }

		walletText.text = string.Format("{0}/{1}", 
			StringFormatter.FormatValueString(Singleton<PerkManager>.instance.GetCachedPerkPoints()),
			StringFormatter.FormatValueString(Singleton<ConfigManager>.instance.PerkPointCachedMax));

		// The fill is the cached share of the cap; for example, 3 of 10 gives 0.3.
		perkIcon.fillAmount = (float)Singleton<PerkManager>.instance.GetCachedPerkPoints() / (float)Singleton<ConfigManager>.instance.PerkPointCachedMax; 

		collectText.gameObject.SetActive(Singleton<PerkManager>.instance.GetCachedPerkPoints() > 0);
	}

	public void CollectButtonClicked()
	{
		// Read before collecting, so the animation callback and analytics use the amount taken
		// rather than what is left afterwards.
		double cachedPoints = Singleton<PerkManager>.instance.GetCachedPerkPoints();
		if (cachedPoints < 1)
		{
			return;
		}
		Singleton<PerkManager>.instance.CollectPerkPoints();

        FloatingCurrencyConfig config = new FloatingCurrencyConfig();
        config.startPosition = collectText.transform.TransformPoint(Vector2.zero);
		config.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
        config.burstRadius = 2;
        config.callback = () =>
        {
			Singleton<InventoryManager>.instance.RedeemPendingCurrency("perk_point", cachedPoints);
		};
        config.relativeStrength = 2.5f;
        config.desiredZ = -0.5f;

        config.burstParent = Singleton<GameController>.instance.iconLayerCanvas;

        Singleton<GameController>.instance.PresentCurrencyAnimation(config); 
        
	    RefreshUI();

	    // "Max Points" is "true" when the collected amount reached or passed the cap.
	    Singleton<AnalyticsManager>.instance.TagEvent("Perk Points Collected", new System.Collections.Generic.Dictionary<string, object>()
	    {
            {
                "Max Points", cachedPoints < Singleton<ConfigManager>.instance.PerkPointCachedMax ? "false" : "true"
            }
	    });
	}
}

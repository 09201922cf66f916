/*
 * Displays one objective: its name, description, progress or collect button, and reward.
 * SetObjective fills the text and reward visuals once, then Refresh updates the description and
 * progress. OnEnable repeats Refresh and reports the objective as viewed, and the collect button
 * claims it.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivePanel : MonoBehaviour
{
	private const string FULL_CARD_TERM = "Dialogs/Achievements/FullCard";
	private const string REWARD_AMOUNT_TERM = "Dialogs/Achievements/RewardAmount";
	private const string NAME_FORMAT_TERM = "Dialogs/Achievements/ObjectiveNameFormat";

	[SerializeField]
	private Text _name = null;
	[SerializeField]
	private I2.Loc.Localize _description = null;
	[SerializeField]
	private Image _progress = null;
	[SerializeField]
	private Text _progressText = null;
	[SerializeField]
	private Button _collectButton = null;
	[SerializeField]
	private I2.Loc.Localize _rewardCount = null;
	[SerializeField]
	private Image _borderImage = null;
	[SerializeField]
	private Image _backgroundImage = null;
	[SerializeField]
	[Header("Challenger stuff")]
	private Sprite _challengerBorderReplacement = null;
	[SerializeField]
	private Sprite _challengerBackgroundReplacement = null;
	[Header("Reward stuff")]
	[SerializeField]
	private Image _rewardImage = null;
	[SerializeField]
	private GameObject _wrestlerReward = null;
	[SerializeField]
	private Image _wrestlerRewardImage = null;
	[SerializeField]
	private Image _wrestlerRewardShardImage = null;

	/// <summary>
	/// Null until SetObjective runs; until then, Refresh and OnEnable leave the panel as it is.
	/// </summary>
	private Objective _objective;

	/// <summary>
	/// Swaps in the challenger border and background, then fills the panel like any other
	/// objective.
	/// </summary>
	public void SetChallengerObjective(ChallengerObjective objective)
	{
		_borderImage.sprite = _challengerBorderReplacement;
		_backgroundImage.sprite = _challengerBackgroundReplacement;
		SetObjective(objective);
	}

	public void SetObjective(Objective objective)
	{
		_objective = objective;

		// Viewing is reported only when the panel is visible; an inactive panel reports it from
		// OnEnable instead.
		if (gameObject.activeInHierarchy) {
			_objective.OnViewed();
		}

		// The name format term has {[NAME]} and {[TARGET]} placeholders, filled with the
		// translated objective name and its target.
		_name.text = I2.Loc.LocalizationManager.GetTermTranslation(NAME_FORMAT_TERM).Replace("{[NAME]}", I2.Loc.LocalizationManager.GetTermTranslation(_objective.GetNameTerm())).Replace("{[TARGET]}", _objective.GetTarget ());

		I2.Loc.LocalizationParamsManager descriptionParams = _description.GetComponent<I2.Loc.LocalizationParamsManager>();
		descriptionParams.SetParameterValue("AMOUNT", StringFormatter.FormatValueString(_objective.GetAmount()));
		descriptionParams.SetParameterValue("TARGET", _objective.GetTarget ());

		// Wrestler and shard rewards both show the teammate picture, with the shard overlay only
		// for shards; a wrestler shows the full card term, and the other types show the loot
		// quantity.
		switch (_objective.loot.type) {
		case LootType.Wrestler:
			_rewardImage.gameObject.SetActive(false);
			_wrestlerReward.SetActive(true);
			// A null loot name leaves the teammate sprite unchanged.
			if (_objective.loot.name != null) {
				_wrestlerRewardImage.sprite = SpriteManager.instance.GetSprite(TeammateManager.instance.TeammateForIdentifier(_objective.loot.name).SpriteName);
			}
			_wrestlerRewardShardImage.gameObject.SetActive(false);
			_rewardCount.SetTerm(FULL_CARD_TERM);
			break;
		case LootType.Perk:
			_rewardImage.gameObject.SetActive(true);
			_rewardImage.sprite = SpriteManager.instance.SpriteForCurrency("perk_point");
			_wrestlerReward.SetActive(false);
			_rewardCount.SetTerm(REWARD_AMOUNT_TERM);
			I2.Loc.LocalizationParamsManager perkParams = _rewardCount.GetComponent<I2.Loc.LocalizationParamsManager>();
			perkParams.SetParameterValue("AMOUNT", _objective.loot.quantity.ToString());
			break;
		case LootType.Shard:
			_rewardImage.gameObject.SetActive(false);
			_wrestlerReward.SetActive(true);
			if (_objective.loot.name != null) {
				_wrestlerRewardImage.sprite = SpriteManager.instance.GetSprite(TeammateManager.instance.TeammateForIdentifier(_objective.loot.name).SpriteName);
			}
			_wrestlerRewardShardImage.gameObject.SetActive(true);
			_rewardCount.SetTerm(REWARD_AMOUNT_TERM);
			I2.Loc.LocalizationParamsManager shardParams = _rewardCount.GetComponent<I2.Loc.LocalizationParamsManager>();
			shardParams.SetParameterValue("AMOUNT", _objective.loot.quantity.ToString());
			break;
		case LootType.HardCurrency:
			_rewardImage.gameObject.SetActive(true);
			_rewardImage.sprite = SpriteManager.instance.SpriteForCurrency("gold");
			_wrestlerReward.SetActive(false);
			_rewardCount.SetTerm(REWARD_AMOUNT_TERM);
			I2.Loc.LocalizationParamsManager garamsParams = _rewardCount.GetComponent<I2.Loc.LocalizationParamsManager>();
			garamsParams.SetParameterValue("AMOUNT", _objective.loot.quantity.ToString());
			break;
		default:
			// Other loot types are only logged, leaving the reward visuals as they were.
			Debug.LogErrorFormat(this, "Loot {0} is not supported in objectives panel", _objective.loot);
			break;
		}

		Refresh();
	}

	private void OnEnable()
	{
		if (_objective != null) {
			_objective.OnViewed();
		}
		Refresh();
	}

	/// <summary>
	/// Re-reads state from the objective each time the panel is set or enabled.
	/// </summary>
	private void Refresh() {
		if (_objective == null) {
			return;
		}

		_description.SetTerm(_objective.GetDescriptionTerm());

		// A completed objective shows the collect button and the challenger border in place of the
		// progress bar.
		if (_objective.completed) {
			_collectButton.gameObject.SetActive(true);
			_progress.gameObject.SetActive(false);
			_progressText.gameObject.SetActive(false);
			_borderImage.sprite = _challengerBorderReplacement;
		} else {
			_collectButton.gameObject.SetActive(false);
			_progress.gameObject.SetActive(true);
			_progress.fillAmount = _objective.Progress();
			_progressText.gameObject.SetActive(true);
			// Shown as current/target, for example 3/10, with the bar filled from Progress().
			_progressText.text = string.Format("{0}/{1}", StringFormatter.FormatValueString(_objective.GetCurrentAmount()), StringFormatter.FormatValueString(_objective.GetAmount()));
		}
	}

	public void OnCollectClicked()
	{
		// Claiming is left to the objective; this panel does not change its own display here.
		_objective.Claim();
	}
}

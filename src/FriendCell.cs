/*
 * Renders one row of the friends list from a FriendData record. Setup stores the record, and
 * Refresh copies its tags, Facebook name and photo into the UI, then shows or hides buttons
 * according to a one-letter status. Button handlers pass the stored friend id to FriendManager,
 * and the gift handlers also tag analytics events. Cells compare by currentStage in descending
 * order, which FriendDialog relies on when sorting and numbering rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;

public class FriendCell : MonoBehaviour, System.IComparable {
	[SerializeField] private Button _addButton;
	[SerializeField] private Button _removeButton;
	[SerializeField] private Button _sendGiftButton;
	[SerializeField] private Button _receiveGiftButton;
	[SerializeField] protected Text _friendName;
	[SerializeField] protected Text _currentStageLabel;
	[SerializeField] protected Image _wrestlerTypeIcon;
	[SerializeField] protected Text _currentRankingLabel;

	[SerializeField] protected Text _specialMoveLabel;
	[SerializeField] protected Image _profilePicture;

	private FriendData _friendData;
	/// <summary>
	/// Returns null until Setup has supplied a record.
	/// </summary>
	public string id { get { return _friendData == null ? null : _friendData.friendId; } }

	/// <summary>
	/// Must run before Refresh or any button handler, since those dereference the stored record.
	/// </summary>
	public void Setup(FriendData friendData) {
		_friendData = friendData;
		Refresh();
	}

	/// <summary>
	/// Read by CompareTo to order cells; subclasses set it directly.
	/// </summary>
	protected int currentStage;
	private const string CURRENT_STAGE_KEY = "current_stage";
	private const string WRESTLER_TYPE_KEY = "wrestler_type";

	public virtual void Refresh() {
		string name = "????";
		string stage = "0";
		string combatantType = "technician";
		string signatureMove = string.Empty;

		if (_friendData.tags != null) {
			string value;
			if (_friendData.tags.TryGetValue("name", out value)) name = value;
			if (_friendData.tags.TryGetValue("combatant_type", out value)) combatantType = value;
			if (_friendData.tags.TryGetValue("stage", out value)) stage = value;
			if (_friendData.tags.TryGetValue("signature_move", out value)) signatureMove = value;
			// A non-numeric stage such as "abc" still appears on the label, but TryParse sets
			// currentStage to 0; when tags are null, currentStage keeps its previous value.
			int.TryParse(stage, out currentStage);
		} else {
			Debug.LogWarning("Friend tags for id " + _friendData.friendId + " are null", this);
		}

		if (_currentStageLabel != null) { 
			_currentStageLabel.text = stage;
		}
		if (_wrestlerTypeIcon != null) {
			_wrestlerTypeIcon.sprite = SpriteManager.instance.GetSprite(string.Format("icon-type-{0}", combatantType));
		}
		if (_specialMoveLabel != null) {
			_specialMoveLabel.text = signatureMove;
		}
		// A Facebook full name, when fully present, overrides the name tag.
		if (_friendData.friendInfo != null && _friendData.friendInfo.FacebookInfo != null && _friendData.friendInfo.FacebookInfo.FullName != null) {
			_friendName.text = _friendData.friendInfo.FacebookInfo.FullName;
		} else {
			_friendName.text = name;
		}

		if (_friendData.profilePhoto != null) {
			_profilePicture.sprite = _friendData.profilePhoto;
			_profilePicture.gameObject.SetActive(true);
		} else {
			_profilePicture.gameObject.SetActive(false);
		}

		// Statuses "t", "y" and "s" show the add button and hide stage and type, with "y" leaving
		// it disabled and "s" hiding remove; "f" and "a" hide every button and show stage and
		// type. The gift buttons are hidden in every listed status, and any other status leaves
		// the previous visibility untouched.
		switch (_friendData.status) {
			case "t":
				_addButton.gameObject.SetActive(true);
				_addButton.interactable = true;
				_removeButton.gameObject.SetActive(true);
				_sendGiftButton.gameObject.SetActive(false);
				_receiveGiftButton.gameObject.SetActive(false);
				_currentStageLabel.transform.parent.gameObject.SetActive(false);
				_wrestlerTypeIcon.gameObject.SetActive(false);
				break;
			case "y":
				_addButton.gameObject.SetActive(true);
				_addButton.interactable = false;
				_removeButton.gameObject.SetActive(true);
				_sendGiftButton.gameObject.SetActive(false);
				_receiveGiftButton.gameObject.SetActive(false);
				_currentStageLabel.transform.parent.gameObject.SetActive(false);
				_wrestlerTypeIcon.gameObject.SetActive(false);
				break;
			case "f":
				_addButton.gameObject.SetActive(false);
				_addButton.interactable = false;
				_removeButton.gameObject.SetActive(false);
				_sendGiftButton.gameObject.SetActive(false);
				_receiveGiftButton.gameObject.SetActive(false);
				_currentStageLabel.transform.parent.gameObject.SetActive(true);
				_wrestlerTypeIcon.gameObject.SetActive(true);
				break;
			case "a":
				_addButton.gameObject.SetActive(false);
				_addButton.interactable = false;
				_removeButton.gameObject.SetActive(false);
				_sendGiftButton.gameObject.SetActive(false);
				_receiveGiftButton.gameObject.SetActive(false);
				_currentStageLabel.transform.parent.gameObject.SetActive(true);
				_wrestlerTypeIcon.gameObject.SetActive(true);
				break;
			case "s":
				_addButton.gameObject.SetActive(true);
				_addButton.interactable = true;
				_removeButton.gameObject.SetActive(false);
				_sendGiftButton.gameObject.SetActive(false);
				_receiveGiftButton.gameObject.SetActive(false);
				_currentStageLabel.transform.parent.gameObject.SetActive(false);
				_wrestlerTypeIcon.gameObject.SetActive(false);
				break;
		}
	}

	public void OnAddButtonClicked() {
		// Only "t" and "s" act: "t" accepts a pending request and logs on failure, and "s" queues
		// the friend for adding; other statuses just log a warning.
		switch (_friendData.status) {
			case "t":
				FriendManager.instance.AcceptFriend(_friendData.friendId, (success) => {
					if (!success) {
						TLDebug.LogWarning("Accept friend request failed");
					}
				});
				break;

			case "s":
				TLDebug.Log("Adding suggested friend " + _friendData.friendId);
				FriendManager.instance.QueueAddFriend(_friendData);
				break;

			default:
				TLDebug.LogWarning("Adding this friend shouldn't be possible now");
				break;
		}
	}

	public void OnRemoveButtonClicked() {
		FriendManager.instance.RemoveFriend(_friendData.friendId, null);
	}

	public void OnSendGift() {
		FriendManager.instance.SendBoostToFriend(_friendData.friendId);
		// Count is 1 because this sends to a single friend; FriendDialog's gift-all reports the
		// total instead.
		AnalyticsManager.instance.TagEvent("Boost Sent", new Dictionary<string, object> { { "Count", 1 } });
	}

	public void OnReceiveGift() {
		FriendManager.instance.AcceptBoost(_friendData.friendId);
		AnalyticsManager.instance.TagEvent("Boost Accepted", new Dictionary<string, object> { { "Count", 1 } });
	}

	public void SetRanking(int ranking) {
		// Ranking 3 is shown as "3.".
		_currentRankingLabel.text = string.Format("{0}.", ranking);
	}

	/// <summary>
	/// Orders by descending stage: with this cell at 5 and the other at 12, 12.CompareTo(5) is 1,
	/// so this cell sorts after the other. A null or non-FriendCell argument returns 1, placing
	/// this cell after it.
	/// </summary>
	int System.IComparable.CompareTo(object obj) {
		FriendCell other = obj as FriendCell;

		if (other == this) {
			return 0;
		} else if (other == null) {
			return 1;
		} else {
			return other.currentStage.CompareTo(currentStage);
		}
	}
}

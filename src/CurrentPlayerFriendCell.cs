/*
 * Fills a friend cell with the local player's own data so the player can be ranked among friends
 * by stage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System;
using IdleEngine.Modules;
using Facebook.Unity;

public class CurrentPlayerFriendCell : FriendCell {
	public override void Refresh() {
		IdleEngine.Models.Player player = Singleton<PlayerManager>.instance.Player;
		//Wise to check if the player is logged in first
		if (FB.IsLoggedIn && FacebookManager.instance.PlayerFullName() != null) {
			_friendName.text = FacebookManager.instance.PlayerFullName();
		} else {
			_friendName.text = player.Name;
		}

		_wrestlerTypeIcon.sprite = SpriteManager.instance.GetSprite(string.Format("icon-type-{0}", player.CombatantTypeId));
		// Sets the inherited currentStage used by FriendCell sorting; Math.Round rounds halves to
		// even, so a record of 12.5 gives 12 and 12.6 gives 13.
		currentStage = (int)Math.Round(AchievementManager.instance.GetRecord("highest_stage"));
		_currentStageLabel.text = currentStage.ToString(CultureInfo.InvariantCulture);

		if (_specialMoveLabel != null) {
			_specialMoveLabel.text = player.SignatureMoveName;
		}

		// The photo object is hidden entirely when no sprite is returned.
		Sprite sprite = FacebookManager.instance.PlayerProfilePhoto();
		if(sprite != null) {
			_profilePicture.sprite = sprite;
			_profilePicture.gameObject.SetActive(true);
		} else {
			_profilePicture.gameObject.SetActive(false);
		}
	}
}

/*
 * Shows the friends list and the player's friend code, rebuilding every row when FriendManager
 * raises its list event and refreshing a single row on its info event. Each rebuild destroys the
 * existing cells, creates one per friend plus one for the local player, sorts them by stage and
 * reparents them in that order with 1-based rankings. Bulk gift and collect buttons loop over all
 * friends, and the Facebook button either shares the friend code or starts a login. Event
 * subscriptions are made in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using IdleEngine.Modules;
using PlayFab;

public class FriendDialog : MonoBehaviour {
	[SerializeField] private Text _friendCodeText;
	[SerializeField] private GameObject _friendCellPrefab;
	[SerializeField] private GameObject _currentPlayerFriendCellPrefab;
	[SerializeField] private RectTransform _friendCellArea;
	[SerializeField] private Button _acceptAllButton;
	[SerializeField] private Button _giftAllButton;
	[SerializeField] private Button _shareOnFacebookButton;
	[SerializeField] private Button _logIntoFacebookButton;
	[SerializeField] private Button _friendCodeInviteButton;

	private void Start() {
		if (BackendManager.instance.loggedIn) {
			_friendCodeText.transform.parent.gameObject.SetActive(true);
			I2.Loc.LocalizationParamsManager lpm = _friendCodeText.GetComponent<I2.Loc.LocalizationParamsManager>();
			if (lpm != null) {
				// The code is wrapped in a white color tag and passed as the CODE parameter of the
				// localized text; without the parameter component, the raw code replaces the text.
				string coloredCode = string.Format("<color={0}>{1}</color>", "#ffffff", FriendManager.instance.friendCode);
				lpm.SetParameterValue("CODE", coloredCode, true);
			} else {
				_friendCodeText.text = FriendManager.instance.friendCode;
			}
		} else {
			_friendCodeText.transform.parent.gameObject.SetActive(false);
		}

		FriendManager.instance.OnFriendListUpdated += OnFriendListUpdated;
		FriendManager.instance.OnFriendInfoUpdated += OnFriendInfoUpdated;

		OnFriendListUpdated(true);
	}

	private void OnEnable() {
		//Don't do it in start so that the friend manager has time to initialize
		if (BackendManager.instance.loggedIn) {
			FriendManager.instance.Refresh();
			_friendCells.Sort();
		}
	}

	private void OnDestroy() {
		FriendManager.instance.OnFriendListUpdated -= OnFriendListUpdated;
		FriendManager.instance.OnFriendInfoUpdated -= OnFriendInfoUpdated;
	}

	private List<FriendCell> _friendCells = new List<FriendCell>();

	public void OnFriendListUpdated(bool success) {
		RefreshButtons();
		_friendCells.Clear();

		// Iterates backwards and destroys only children that carry a FriendCell, so other content
		// in the area stays. Unity destroys objects at frame end, so old cells remain children
		// until then.
		for (int i = _friendCellArea.childCount - 1; i >= 0; i--) {
			if (_friendCellArea.GetChild(i).GetComponent<FriendCell>() != null) {
				Destroy(_friendCellArea.GetChild(i).gameObject);
			}
		}
	
		foreach (FriendData data in FriendManager.instance.allFriends.Values) {
			GameObject cellObj = Instantiate(_friendCellPrefab);
			FriendCell cell = cellObj.GetComponent<FriendCell>();

			cell.Setup(data);

			_friendCells.Add(cell);
		}

		// Always true here, so the player's own cell is added whenever its prefab is assigned.
		bool displayCurrentPlayerCell = true;

		if (displayCurrentPlayerCell && _currentPlayerFriendCellPrefab != null) {
			GameObject cellObj = Instantiate(_currentPlayerFriendCellPrefab);
			CurrentPlayerFriendCell cell = cellObj.GetComponent<CurrentPlayerFriendCell>();
			cell.Refresh();

			_friendCells.Add(cell as FriendCell);
		}

		_friendCells.Sort();
			
		for (int i = 0; i < _friendCells.Count; i++) {
			FriendCell cell = _friendCells[i];
			cell.SetRanking(i + 1);
			// Parenting in sorted order makes sibling order match rank, since each SetParent
			// appends the cell as the last child.
			cell.transform.SetParent(_friendCellArea, false);
		}
	}

	public void OnFriendInfoUpdated(string friendId) {
		RefreshButtons();
		for (int i = 0; i < _friendCells.Count; ++i) {
			// Stops at the first match; an id with no cell only logs a warning.
			if (_friendCells[i].id == friendId) {
				_friendCells[i].Refresh();
				return;
			}
		}

		Debug.LogWarning("Unknown friend id: " + friendId, this);
	}

	public void RefreshButtons() {
		bool noGifts = true;
		bool noBoosts = true;

		foreach (FriendData fdata in FriendManager.instance.allFriends.Values) {
			// Gift-all is enabled when at least one friend has status "f", and collect-all when at
			// least one friend has a boost available.
			if (fdata.status == "f") {
				noGifts = false;
			}
			if (FriendManager.instance.BoostAvailable(fdata.friendId)) {
				noBoosts = false;
			}
		}

		_giftAllButton.interactable = !noGifts;
		_acceptAllButton.interactable = !noBoosts;
		// Both invite buttons need a backend login; the Facebook button label switches between
		// inviting friends and connecting, depending on Facebook login state.
		_logIntoFacebookButton.interactable = _friendCodeInviteButton.interactable = BackendManager.instance.loggedIn;
		if(FacebookManager.instance.IsLoggedInToFacebook()) {
			_logIntoFacebookButton.GetComponentInChildren<I2.Loc.Localize>().SetTerm("Dialogs/Friends/Button/InviteFacebookFriends", null);
		} else {
			_logIntoFacebookButton.GetComponentInChildren<I2.Loc.Localize>().SetTerm("Dialogs/Friends/Button/FacebookConnect", null);
		}
	}
	public void OnGiftAllClicked() {
		// Sends to each friend with status "f" and tags one analytics event with the total count,
		// which may be 0.
		int boostsSent = 0;
		foreach (FriendData fdata in FriendManager.instance.allFriends.Values) {
			if (fdata.status == "f") {
				FriendManager.instance.SendBoostToFriend(fdata.friendId);
				boostsSent++;
			}
		}

		AnalyticsManager.instance.TagEvent("Boost Sent", new Dictionary<string, object> { { "Count", boostsSent } });
	}

	public void OnCollectAllClicked() {
		int boostsAccepted = 0;
		foreach (FriendData fdata in FriendManager.instance.allFriends.Values) {
			if (FriendManager.instance.BoostAvailable(fdata.friendId)) {
				FriendManager.instance.AcceptBoost(fdata.friendId);
				boostsAccepted++;
			}
		}

		AnalyticsManager.instance.TagEvent("Boost Accepted", new Dictionary<string, object> { { "Count", boostsAccepted } });
	}

	public void OnFacebookClicked() {
		if (FacebookManager.instance.IsLoggedInToFacebook()) {
			OnShareFriendCodeOnFacebookClicked();
		} else {
			FacebookManager.instance.LoginToFacebook((result, error, accessToken) => {
				GameManager.instance.UpdatePublicInfo();
				RefreshButtons();
				// When the Facebook account is already linked elsewhere and no "unlinkFBError"
				// preference exists, the access token is saved to PlayerPrefs and written to disk
				// before loading "ClearScene", so it survives the scene change.
				if (error != null && error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed) {
					if (PlayerPrefs.HasKey("unlinkFBError")) {
						Debug.LogWarning("Generic dialog and helpshift not implemented. Cannot unlink Facebook account.");
					} else {
						Debug.LogWarning("Generic dialog not implemented. Unlinking facebook and reseting...");
						PlayerPrefs.SetString("unlinkFacebookToken", accessToken);
						PlayerPrefs.Save();
						UnityEngine.SceneManagement.SceneManager.LoadScene("ClearScene");
					}
				}
			});
		}
	}

	public void OnShareFriendCodeOnFacebookClicked() {
		string message = I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/Friends/FacebookShare").Replace("{[FRIEND_CODE]}", FriendManager.instance.friendCode);
		Debug.Log("Sharing message on facebook : " + message);
		FacebookManager.instance.ShareToFacebook(ConfigManager.instance.FacebookShareUrl, message, delegate(bool result) {
		});
	}

	public void OnFriendCodeInviteButtonClicked() {
		var friendDialogs = GameController.instance.addFriendDialog.GetComponentsInParent<GenericDialog>(true);
		// Shows the first GenericDialog found on the add-friend dialog or its parents, including
		// inactive ones.
		friendDialogs[0].SetDialogVisible(true);
	}
}

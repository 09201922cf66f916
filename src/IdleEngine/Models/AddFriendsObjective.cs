/*
 * A DeltaObjective measured by FriendManager's friend count. A new objective takes its target from
 * the current count, and it then subscribes so that every friend list or friend info update runs
 * Check again.
 */
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Have more friends (accepted both ways) than when given.
	/// </summary>
	public class AddFriendsObjective : DeltaObjective
	{
		public AddFriendsObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			// A restored objective keeps its saved target, so only a new one calls SetTarget.
			if (saved == null)
			{
				SetTarget();
			}
			Listen();
		}

		protected override double CurrentValue()
		{
			return FriendManager.instance.FriendCount();
		}

		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				FriendManager.instance.OnFriendListUpdated += OnFriendListUpdated;
				FriendManager.instance.OnFriendInfoUpdated += OnFriendInfoUpdated;
			}
			else
			{
				FriendManager.instance.OnFriendListUpdated -= OnFriendListUpdated;
				FriendManager.instance.OnFriendInfoUpdated -= OnFriendInfoUpdated;
			}
		}

		/// <summary>
		/// The success flag is ignored, so Check runs whether the list update succeeded or not.
		/// </summary>
		private void OnFriendListUpdated(bool success)
		{
			Check();
		}

		private void OnFriendInfoUpdated(string friendId)
		{
			Check();
		}
	}
}

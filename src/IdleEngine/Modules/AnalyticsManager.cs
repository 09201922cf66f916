using UnityEngine;
using System.Collections.Generic;
using IdleEngine.Modules;
using LocalyticsUnity;

/// Used for reporting various player info upsream to our developers.

namespace IdleEngine.Modules {

	public class AnalyticsManager : Singleton<AnalyticsManager> {

		//override superProperties from within appropriate managers
		//e.g. IAPManager.cs overrides this with a section about whether the user has ever use IAP
		// Super Properties should be set before event tagging

		// If your event has existing attributes and you are going to add IDs to your attributes like e.g. adding 
		// a 'custom ID' to a 'Collection Forged' event then you should preample the unique number with an letter and underscore something like 'c_'
		// This helps in our cube reporting that this number is a unique number and not a categorical number


		public delegate Dictionary<string, object> SuperPropertiesDelegate();
		public SuperPropertiesDelegate GetSuperProperties;

		// Event names and attribute keys shared by several calls.
		public static class Event {
			public const string SpinnerPlay = "Spinner Play";
			public const string SpinnerUpgraded = "Spinner Upgraded";
		}

		public static class ParameterName {
			public const string Outcome = "Outcome";
			public const string RerollCount = "Reroll Count";
			public const string Upgrades = "Upgrades";
			public const string Identifier = "Identifier";
		}

		private bool localyticsEnabled = false;

		/// <summary>
		/// Localytics is switched on here, so calls made before Awake are dropped by the enabled
		/// checks.
		/// </summary>
		protected override void Awake() {
			base.Awake();

			localyticsEnabled = true;
			Localytics.LoggingEnabled = true;
		}

		//Localytics must be manually initialized (rather than automatically) in order to control timing. It's highly recommended you set a customer ID before your app is initialized.
		public void SetCustomerID(string customerID) {
			if (localyticsEnabled) {
				Localytics.CustomerId = customerID;
			}
		}
	
		/// Tracking Events
		public void TagEvent(string eventName, Dictionary<string, object> attributes = null, long revenue = 0) {
			// Super properties overwrite event attributes with the same key; when no attributes
			// were passed, the dictionary returned by the delegate is used directly, so the
			// experiment groups added below are written into that same dictionary.
			if (GetSuperProperties != null){
				Dictionary<string, object> superProperties = GetSuperProperties();

				if (superProperties != null){
					if (attributes == null) {
						attributes = superProperties;
					} else {
						foreach (string key in superProperties.Keys) {
							attributes[key] = superProperties[key];
						}
					}
				}
			}
			if (attributes == null) {
				attributes = new Dictionary<string, object>();
			}

			if (Singleton<BackendManager>.instance.experimentToGroupMap != null) {

				// Keys are copied first so the map is read by index rather than enumerated while
				// attributes is written, which may be the same object.
				List<string> cachedKeys = new List<string>(Singleton<BackendManager>.instance.experimentToGroupMap.Keys);
				for (int i = 0; i < cachedKeys.Count; i++) {
					var key = cachedKeys[i];
					attributes[key] = Singleton<BackendManager>.instance.experimentToGroupMap[key];
				}
			}

			if (localyticsEnabled) {
				Localytics.TagEvent(eventName, StringifyDictionary(attributes), revenue);
			}
		}

		public void TagScreen(string screenName){
			if (localyticsEnabled) {
				Localytics.TagScreen(screenName);
			}
		}

		// SetCustomDimension accepts an int between 0 and 20 inclusive for setting custom dimensions set in Localytics 
		public void SetCustomDimension(int dimension, string value){
			if (localyticsEnabled) {
				Localytics.SetCustomDimension(dimension, value);
			}
		}

		// Setting Profile Attributes
		// http://developer.localytics.com/documentation/android/integrate/tag-customer-data/smart-profile
		public void SetProfileAttribute(string attribute, long value) {
			if (localyticsEnabled) {
				Localytics.SetProfileAttribute(attribute, value, Localytics.ProfileScope.Application);
			}
		}

		public void SetProfileAttribute(string attribute, string value) {
			if (localyticsEnabled) {
				Localytics.SetProfileAttribute(attribute, value, Localytics.ProfileScope.Application);
			}
		}

		// Incrementing profile attributes set with setProfileAttribute(), e.g. casino coins from 100 to 200
		public void AddToProfileAttribute(string attribute, long delta) {
			if (localyticsEnabled) {
				Localytics.IncrementProfileAttribute(attribute, delta, Localytics.ProfileScope.Application);
			}
		}

		Dictionary<string, string> StringifyDictionary(Dictionary<string, object> dict) {
			var ret = new Dictionary<string, string>();
			foreach (var key in dict.Keys) {
                // Each value is converted with ToString; a null value throws
                // NullReferenceException and aborts the tag.
                ret[key] = dict[key].ToString();
            }
			return ret;
		}
	}
}

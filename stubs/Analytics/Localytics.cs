// Stand-in for the Localytics analytics SDK: nothing is sent; tagged events are logged when logging is on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LocalyticsUnity
{
    public static class Localytics
    {
        public enum ProfileScope
        {
            Application,
            Organization
        }

        public static bool LoggingEnabled { get; set; }
        public static string CustomerId { get; set; }

        /// <summary>
        /// customerValueIncrease is ignored and left out of the logged line; the SDK adds it to the
        /// customer's value.
        /// </summary>
        public static void TagEvent(string eventName, Dictionary<string, string> attributes = null, long customerValueIncrease = 0)
        {
            if (LoggingEnabled)
            {
                string values = attributes == null ? string.Empty : string.Join(", ", attributes.Select(pair => pair.Key + "=" + pair.Value));
                Debug.Log("Localytics: event " + eventName + " {" + values + "}");
            }
        }

        public static void TagScreen(string screen)
        {
        }

        public static void SetCustomDimension(int dimension, string value)
        {
        }

        public static void SetProfileAttribute(string attributeName, long attributeValue, ProfileScope scope = ProfileScope.Application)
        {
        }

        public static void SetProfileAttribute(string attributeName, string attributeValue, ProfileScope scope = ProfileScope.Application)
        {
        }

        public static void IncrementProfileAttribute(string attributeName, long attributeValue, ProfileScope scope = ProfileScope.Application)
        {
        }
    }
}

/*
 * Offers CustomEvent overloads that take an event name, one data field name and a typed value
 * (string, string array, int, float or bool), plus a dictionary form marked obsolete. Each body is
 * gated on the static ANALYTICS_ENABLED flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    public static class AnalyticsManager
    {
        /// <summary>
        /// Read at run time; while it is false, no overload enters its gated block.
        /// </summary>
        public static readonly bool ANALYTICS_ENABLED = false;

        // To Use:
        // If your event has an unique data type, create one of these helper functions.
        public static void CustomEvent(string eventName, string eventDataName, string eventDataValue)
        {
            if (ANALYTICS_ENABLED)
            {
            }
        }

        /// <summary>
        /// With exactly one string value, C# overload resolution picks the non-params overload
        /// above, so this one is chosen for zero values or for two or more.
        /// </summary>
        public static void CustomEvent(string eventName, string eventDataName, params string[] eventDataValues)
        {
            if (ANALYTICS_ENABLED)
            {
            }
        }

        public static void CustomEvent(string eventName, string eventDataName, int eventDataValue)
        {
            if (ANALYTICS_ENABLED)
            {
            }
        }

        public static void CustomEvent(string eventName, string eventDataName, float eventDataValue)
        {
            if (ANALYTICS_ENABLED)
            {
            }
        }

        public static void CustomEvent(string eventName, string eventDataName, bool eventDataValue)
        {
            if (ANALYTICS_ENABLED)
            {
            }
        }

        /// <summary>
        /// Calls to this overload raise a compiler warning, not an error.
        /// </summary>
        [Obsolete("CustomEvent using a dictionary is deprecated, please use CustomEvent with datatypes instead.")]
        public static void CustomEvent(string eventName, System.Collections.Generic.IDictionary<string, object> eventData)
        {
            if (ANALYTICS_ENABLED)
            {
            }
        }
    }
}

/*
 * Sends named analytics events to App Center only when the user has allowed tracking; otherwise
 * each call returns without doing anything.
 */
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace DevKit.AppCenter
{
    public static class Event
    {
        public static void Track(string name)
        {
            if (AppCenter.Shared.TrackingMode != AppCenter.TrackingOptions.Allowed)
                return;
            Track(name, null);
        }

        public static void Track(string name, IDictionary<string, string> properties)
        {
            if (AppCenter.Shared.TrackingMode != AppCenter.TrackingOptions.Allowed)
                return;
            // A null property map is sent as an empty dictionary.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties ?? new Dictionary<string, string>());
        }
    }
}

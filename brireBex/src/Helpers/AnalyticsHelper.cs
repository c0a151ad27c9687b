/*
 * Sends usage events only for payload domains that appear among the app's bundled standardized
 * manifests, and redacts any other domain string. The known-domain list is built lazily on first
 * use from each manifest file name without its extension, so by then the application's current App
 * must be able to supply its manifest repository. Each tracking call checks a domain against that
 * list and attaches it, cut to the event property length limit, as the DomainString property.
 */
using NORSANEX.Manifests;
using DevKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace brireBex.Helpers
{
	/// <summary>
	///		Helper object for common Analytics tasks
	/// </summary>
	class AnalyticsHelper
	{
		//------------------------------
		#region Static Variables

		private static readonly Lazy<AnalyticsHelper> Instance = new Lazy<AnalyticsHelper>(() => new AnalyticsHelper());

		#endregion


		//------------------------------
		#region Static Computed Variables

		public static AnalyticsHelper Shared => Instance.Value;

		#endregion


		//------------------------------
		#region Var - Lazy

		public Lazy<List<string>> nonIdentifiablePayloadDomains { get; private set; } = new Lazy<List<string>>(
			() => ((App)System.Windows.Application.Current).BundledManifestRepository.EnumerateStandardizedManifests().Select(fileUri => Path.GetFileNameWithoutExtension(fileUri.LocalPath)).ToList()
		);

		#endregion


		//------------------------------
		#region Initialization

		private AnalyticsHelper() { }

		#endregion


		//------------------------------
		#region Public Methods

		public void TrackPayloadsLoaded(List<string> loadedPayloadDomains)
		{
			// One event is sent per matching entry, so a domain listed twice is tracked twice; a
			// null list throws here.
			foreach (string loadedPayloadDomain in loadedPayloadDomains)
			{
				// The membership test is an exact, case-sensitive string match, so a domain
				// differing from a manifest name only in letter case is not tracked.
				if (nonIdentifiablePayloadDomains.Value.Contains(loadedPayloadDomain))
				{
					Dictionary<string, string> properties = new Dictionary<string, string>()
					{
						{ "DomainString", TruncatedPropertyValue(loadedPayloadDomain) }
					};
					DevKit.AppCenter.Event.Track("Payload loaded", properties);
				}
			}
		}

		public void TrackPayloadsSaved(List<string> savedPayloadDomains)
		{
			// Same filter and truncation as TrackPayloadsLoaded; only the event name differs.
			foreach (string loadedPayloadDomain in savedPayloadDomains)
			{
				if (nonIdentifiablePayloadDomains.Value.Contains(loadedPayloadDomain))
				{
					Dictionary<string, string> properties = new Dictionary<string, string>()
					{
						{ "DomainString", TruncatedPropertyValue(loadedPayloadDomain) }
					};
					DevKit.AppCenter.Event.Track("Payload saved", properties);
				}
			}
		}

		public void TrackPayloadAdded(string addedPayloadDomain)
		{
			// Domains outside the bundled list return early, with no event sent.
			if (!nonIdentifiablePayloadDomains.Value.Contains(addedPayloadDomain))
				return;

			Dictionary<string, string> properties = new Dictionary<string, string>()
			{
				{ "DomainString", TruncatedPropertyValue(addedPayloadDomain) }
			};

			DevKit.AppCenter.Event.Track("Payload added", properties);
		}

		public void TrackHandledError(Exception e, IDictionary<string, string> properties)
		{
			Dictionary<string, string> truncatedProperties = properties.ToDictionary(kvp => kvp.Key, kvp => TruncatedPropertyValue(kvp.Value));
		}

		// keeping such reporting to <= AppCenterEventPropertyMaxLength characters
		private string TruncatedPropertyValue(string value) => value.Substring(0, Math.Min(value.Count(), GlobalConstants.AppCenterEventPropertyMaxLength));

		public string RedactDomainStrings(string domainString)
		{
			string redactedName;

			// Any domain not in the bundled list, including one differing only in case, comes back
			// as "[unfamiliar]"; a known domain is returned unchanged and untruncated.
			if (!nonIdentifiablePayloadDomains.Value.Contains(domainString))
			{
				redactedName = "[unfamiliar]";
			}
			else
			{
				redactedName = domainString;
			}

			return redactedName;
		}

		#endregion
	}
}

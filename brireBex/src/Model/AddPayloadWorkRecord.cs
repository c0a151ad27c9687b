using System.Collections.Generic;

namespace brireBex.Model
{
	/// <summary>
	/// Describes one pending payload import.
	/// </summary>
	public class AddPayloadWorkRecord
	{
		// One of the following three to be non-null
		public string PlistPath { get; set; }
		public Dictionary<string, object> Dictionary { get; set; }
		public string DomainString { get; set; }

		public string DomainDisplayName { get; set; }
		public string PayloadDisplayName { get; set; }
		// Whether to append a second payload with the same identifier will be replaced
		public bool ReplaceSameIdentifier { get; set; }
		/// Whether to append a second payload with the same identifier will need to be converted to a unique payload
		public bool GenerateSameIdentifier { get; set; }
		/// Whether to replace an existing domain with this one, if the domain already exists
		public bool ReplaceUniqueDomain { get; set; }

		/// <summary>
		/// Import from a plist file on disk, under the given domain.
		/// </summary>
		public AddPayloadWorkRecord(string path, string domainString)
		{
			this.PlistPath = path;
			this.DomainString = domainString;
		}

		/// <summary>
		/// Import from an already parsed dictionary, with no domain string given.
		/// </summary>
		public AddPayloadWorkRecord(Dictionary<string, object> dictionary)
		{
			this.Dictionary = dictionary;
		}

		public AddPayloadWorkRecord(Dictionary<string, object> dictionary, string domainString)
		{
			this.Dictionary = dictionary;
			this.DomainString = domainString;
		}
	}
}

/*
 * Builds a map from domain string to PFMDomain by deserializing every manifest file listed by a
 * manifest repository. The default manager uses the main repository when it is ready, else the
 * bundled one, then appends the local override repository's manifests if one exists; the bundled
 * manager reads only the bundled repository. Since override paths come last and assignment
 * replaces earlier entries, an override manifest wins over a repository manifest with the same
 * domain string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using NORSANEX.Manifests;
using NORSANEX.Manifests.Serialization;

namespace brireBex.Prototype
{
	/// <summary>
	/// DomainManager
	/// </summary>
	public class PFMDomainManager
	{
		public ManifestRepository ManifestRepository
		{
			get;
			set;
		} = null;
		
		private Dictionary<string, PFMDomain> Domains
		{
			get;
			set;
		} = new Dictionary<string, PFMDomain>();
		
		private PFMDomainManager(bool bundled = false)
		{
			App app = (App)System.Windows.Application.Current;
			
			List<Uri> manifestURIs;
			
			if (!bundled)
			{
				//Overrides bundle
				if (app.MainManifestRepository.IsReady)
				{
					this.ManifestRepository = app.MainManifestRepository;
				}
				else
				{
					this.ManifestRepository = app.BundledManifestRepository;
				}
				
				manifestURIs = this.ManifestRepository.EnumerateStandardizedManifests();
				
				if (app.OverrideManifestRepository is LocalManifestRepository overrideManifestRepository)
				{
					manifestURIs.AddRange(overrideManifestRepository.EnumerateStandardizedManifests());
				}
			}
			else
			{
				//Just the bundle
				this.ManifestRepository = app.BundledManifestRepository;
				
				manifestURIs = this.ManifestRepository.EnumerateStandardizedManifests();
			}
			
			//Load manifests
			foreach (var manifestURI in manifestURIs)
			{
				// Files that fail to deserialize, and manifests that NewPFMDomain rejects for
				// lacking a title, description, domain or subkeys, are skipped without error.
				Manifest manifest = PFMSerialization.DeserializeFromXMLPlistFile(manifestURI.LocalPath);
				if (manifest == null) continue;
				PFMDomain domain = PFMDomain.NewPFMDomain(manifest);
				if (domain == null) continue;
				
				Domains[domain.DomainString] = domain;
			}
		}
		
		public static PFMDomainManager GetDefaultDomainManager()
		{
			return new PFMDomainManager();
		}
		
		public static PFMDomainManager GetBundledDomainManager()
		{
			return new PFMDomainManager(bundled: true);
		}
		
		public List<PFMDomain> DomainsArray()
		{
			return Domains.Values.ToList();
		}
		
		public PFMDomain GetDomain(string bundleID)
		{
			// Unknown bundle IDs yield null rather than throwing.
			if(!Domains.TryGetValue(bundleID, out PFMDomain domain)) return null;
			
			return domain;
		}
		
		public PFMDomain GeneralConfigurationDomain()
		{
			if (!Domains.TryGetValue(NORSANEX.Manifests.GlobalConstants.GeneralConfigurationDomainString, out PFMDomain domain)) return null;
			
			return domain;
		}
		
		/// <summary>
		/// Path for manifest files bundled with app.
		/// </summary>
		public static Uri BundlePFMFileDirectoryUri()
		{
			string path = Process.GetCurrentProcess().MainModule?.FileName;
			if (path == null) return null;
			
			// Points to the Manifests folder beside the running executable; null when the main
			// module path is unavailable.
			return new Uri(Path.Combine(Path.GetDirectoryName(path), "Manifests"));
		}
		
		public static (System.Windows.Media.ImageSource image, bool isTemplate) IconForDomain(string domainString)
		{
			if (System.Windows.Application.Current is App app)
			{
				// Only the bundled repository is consulted for icons, even when the main or
				// override repository supplied the manifest.
				if (app.BundledManifestRepository?.IconDataForDomain(domainString) is DomainIconRecord iconRecord)
				{
					if (Utilities.BitmapImageFromByteArray(iconRecord.Data) is BitmapImage bitmapImage)
					{
						return (image: bitmapImage, isTemplate: iconRecord.IsTemplate);
					}
				}
			}
			
			// Reached when there is no App, no icon record, or data that does not decode to a
			// BitmapImage.
			return (image: DomainIconDefault, isTemplate: true);
		}
		
		public static BitmapImage DomainIconDefault = Utilities.LoadBundleImage("domainIconDefault.png");
	}
}

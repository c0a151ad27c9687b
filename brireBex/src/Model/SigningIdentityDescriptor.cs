/*
 * Describes a signing identity with immutable properties, and treats two descriptors as the same
 * identity when their thumbprints match ignoring case. Equals, both operators and GetHashCode all
 * rest on that one comparison. Descriptors therefore match as dictionary keys even when their
 * other fields differ.
 */
using System;

namespace brireBex.Model
{
	public class SigningIdentityDescriptor : IEquatable<SigningIdentityDescriptor>
	{
		public string Thumbprint { get; }
		public string SerialNumber { get; }
		public string CommonName { get; }
		public DateTime? ExpiryDate { get; }
		public bool IsTrusted { get; }
		public bool IsInstalled { get; }
		public string IssuerDistinguishedName { get; }

		public SigningIdentityDescriptor(string thumbprint, string serialNumber, string commonName, DateTime? expiryDate, bool isTrusted, bool isInstalled, string issuerDistinguishedName = null)
		{
			this.Thumbprint = thumbprint;
			this.SerialNumber = serialNumber;
			this.CommonName = commonName;
			this.ExpiryDate = expiryDate;
			this.IsTrusted = isTrusted;
			this.IsInstalled = isInstalled;
			this.IssuerDistinguishedName = issuerDistinguishedName;
		}

		/// <summary>
		/// For an identity known only by its stored numbers: not installed, so it is picked again on
		/// save.
		/// </summary>
		public SigningIdentityDescriptor(string thumbprint, string serialNumber) : this(thumbprint, serialNumber, null, null, false, false)
		{
		}

		public bool Equals(SigningIdentityDescriptor other)
		{
			// Casting to object makes this a plain reference check, not a call into the overloaded
			// == operator.
			if ((object)other == null)
			{
				return false;
			}

			// Only the thumbprint counts: descriptors with thumbprints "AB12" and "ab12" are equal
			// even if their serial numbers or trust flags differ.
			return StringComparer.OrdinalIgnoreCase.Equals(this.Thumbprint, other.Thumbprint);
		}

		public override bool Equals(object other)
		{
			if (!(other is SigningIdentityDescriptor otherSigningIdentity))
			{
				return false;
			}

			return this.Equals(otherSigningIdentity);
		}

		public static bool operator ==(SigningIdentityDescriptor lhs, SigningIdentityDescriptor rhs)
		{
			// Two null references compare equal here; a null and a non-null reference compare
			// unequal.
			if ((object)lhs is null || (object)rhs is null)
			{
				return (object)lhs is null && (object)rhs is null;
			}

			return lhs.Equals(rhs);
		}

		public static bool operator !=(SigningIdentityDescriptor lhs, SigningIdentityDescriptor rhs)
		{
			return !(lhs == rhs);
		}

		public override int GetHashCode()
		{
			// Hashes with the same case-insensitive comparer as Equals, so equal descriptors give
			// equal hash codes.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Thumbprint);
		}
	}
}

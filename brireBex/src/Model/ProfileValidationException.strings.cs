/*
 * A family of profile validation exceptions in which the concrete type names the failed check, and
 * the payload-based variants carry the offending payload. None of them sets a message, so callers
 * tell failures apart by catching or testing the type.
 */
using System;

namespace brireBex.Model
{
	public class ProfileValidationException : Exception
	{
		public ProfileValidationException() : base() { }
	}

	public class PayloadBasedProfileValidationException : ProfileValidationException
	{
		/// <summary>
		/// Set once in the constructor, so a handler can point at the payload that failed
		/// validation.
		/// </summary>
		public Payload CausingPayload { get; private set; }

		public PayloadBasedProfileValidationException(Payload payload) : base()
		{
			this.CausingPayload = payload;
		}
	}

	public class NonUniquePayloadUUIDFoundException : PayloadBasedProfileValidationException
	{
		public NonUniquePayloadUUIDFoundException(Payload payload) : base(payload) { }
	}

	public class NonUniquePayloadIdentifierFoundException : PayloadBasedProfileValidationException
	{
		public NonUniquePayloadIdentifierFoundException(Payload payload) : base(payload) { }
	}

	public class NoRequiredPayloadUUIDKeyFoundException : PayloadBasedProfileValidationException
	{
		public NoRequiredPayloadUUIDKeyFoundException(Payload payload) : base(payload) { }
	}

	public class NoRequiredPayloadIdentifierFoundException : PayloadBasedProfileValidationException
	{
		public NoRequiredPayloadIdentifierFoundException(Payload payload) : base(payload) { }
	}

	public class IdentifierValueEqualsItsDefaultException : PayloadBasedProfileValidationException
	{
		public IdentifierValueEqualsItsDefaultException(Payload payload) : base(payload) { }
	}
}

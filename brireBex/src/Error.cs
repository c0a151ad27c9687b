/*
 * Carries a failure as an optional exception and/or an optional user message; Unknown leaves both
 * null.
 */
namespace brireBex {

	public struct Error {
		public System.Exception? exceptionSource;
		public string?           userMessage;

		public Error(
			string? userMessage
		) {
			this.userMessage = userMessage;
			exceptionSource = null;
		}

		public Error(
			System.Exception? exceptionSource
		) {
			this.exceptionSource = exceptionSource;
			userMessage = null;
		}

		public Error(
			System.Exception? exceptionSource,
			string?           defaultUserMessage
		) {
			this.exceptionSource = exceptionSource;
			userMessage          = defaultUserMessage;
		}

		/// <summary>
		/// Casting null to string? selects one constructor, because a bare null would match both
		/// single-parameter overloads ambiguously.
		/// </summary>
		public static Error Unknown() => new Error((string?) null);

	}

}

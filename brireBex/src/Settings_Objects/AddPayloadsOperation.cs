/*
 * Holds mutable state for one add-payloads pass: two skip flags, a payload count fixed at
 * construction, a string-to-string map and the list of payloads added.
 */
using System.Collections.Generic;
using brireBex.Model;

namespace brireBex.Settings_Objects {
    class AddPayloadsOperation {
        internal bool SkipOnUniqueDomainError;
        internal bool SkipOnSameIdentifierError;
        internal int NumberOfPayloadsInInteraction;
        internal Dictionary<string, string> ReplacedUUIDs = new Dictionary<string, string>();
        internal List<Payload> AddedPayloads = new List<Payload>();

        internal AddPayloadsOperation(int numberOfPayloadsInInteraction) {
            NumberOfPayloadsInInteraction = numberOfPayloadsInInteraction;
        }
    }
}

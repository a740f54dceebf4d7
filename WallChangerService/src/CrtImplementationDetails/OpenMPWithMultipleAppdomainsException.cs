/*
 * Exception type with no state of its own; the protected constructor lets it be rebuilt from
 * serialized data, as the Serializable attribute requires.
 */
using System;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails {
    [System.Serializable]
    internal class OpenMPWithMultipleAppdomainsException: System.Exception {
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        public OpenMPWithMultipleAppdomainsException() {
        }
    }
}

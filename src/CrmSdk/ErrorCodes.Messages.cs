/*
 * Maps a few Dataverse error codes to user-facing messages, using named constants for the codes
 * and a lookup from code to text.
 */
using System.Collections.Generic;

namespace CrmSdk
{
    public sealed partial class ErrorCodes
    {
        /// <summary>
        /// These hex literals exceed int.MaxValue, so unchecked casts keep their bit pattern as
        /// negative ints that match signed error codes.
        /// </summary>
        public const int ObjectDoesNotExist = unchecked((int)0x80040217);
        public const int PrivilegeDenied = unchecked((int)0x80040220);
        public const int DuplicateRecord = unchecked((int)0x80040237);
        public const int InvalidArgument = unchecked((int)0x80040203);

        private static readonly Dictionary<int, string> messages = new Dictionary<int, string>
        {
            { ObjectDoesNotExist, "The requested record was not found or you do not have sufficient permissions to view it." },
            { PrivilegeDenied, "You do not have the privilege to perform this action in Veltebex." },
            { DuplicateRecord, "A record with matching key values already exists." },
            { InvalidArgument, "An invalid argument was sent to Veltebex." },
        };

        /// <summary>
        /// Returns the message for a Dataverse error code, or null when the code has none.
        /// </summary>
        public static string GetErrorMessage(int errorCode)
        {
            // Unknown codes give null, so callers must fall back to their own text.
            return messages.TryGetValue(errorCode, out string message) ? message : null;
        }
    }
}

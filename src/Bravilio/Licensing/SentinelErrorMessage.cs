using System.Collections;

namespace Bravilio.Licensing
{
    /// <summary>
    /// Holds the license system's return codes and maps each one to a readable message.
    /// </summary>
    public class SentinelErrorMessage
    {
        #region LicenseErrorCodes

        /* UNIVERSAL RETURN CODES */

        /// <summary>
        /// Successful operation
        /// </summary>
        public const int LS_SUCCESS = 0;

        /// <summary>
        /// No token for this feature. 
        /// This is returned when no tokens for this feature remain on the license server at the time the request is made,
        /// even if the request is for zero units or for clock tampering.
        /// </summary>
        public const int VLS_NO_LICENSE_GIVEN = 1;

        /// <summary>
        /// NULL or blank appname not allowed
        /// </summary>
        public const int VLS_APP_UNNAMED = 2;

        /// <summary>
        /// No computer name on license server host
        /// </summary>
        public const int VLS_HOST_UNKNOWN = 3;

        /// <summary>
        /// No FILE satisfying license server name
        /// </summary>
        public const int VLS_NO_SERVER_FILE = 4;

        /// <summary>
        /// Cannot talk to server on specified host
        /// </summary>
        public const int VLS_NO_SERVER_RUNNING = 5;

        /// <summary>
        /// Server locked for this feature though server running
        /// </summary>
        public const int VLS_APP_NODE_LOCKED = 6;

        /// <summary>
        /// Attempt to return nonexistent token
        /// </summary>
        public const int VLS_NO_KEY_TO_RETURN = 7;

        /// <summary>
        /// Unable to return token
        /// </summary>
        public const int VLS_RETURN_FAILED = 8;

        /// <summary>
        /// No more clients available
        /// </summary>
        public const int VLS_NO_MORE_CLIENTS = 9;

        /// <summary>
        /// Feature not listed on server
        /// </summary>
        public const int VLS_NO_MORE_FEATURES = 10;

        /// <summary>
        /// Incorrect call
        /// </summary>
        public const int VLS_CALLING_ERROR = 11;

        /// <summary>
        /// Internal sm error
        /// </summary>
        public const int VLS_INTERNAL_ERROR = 12;

        /// <summary>
        /// SM Unrecoverable error
        /// </summary>
        public const int VLS_SEVERE_INTERNAL_ERROR = 13;

        /// <summary>
        /// Server took too long to respond
        /// </summary>
        public const int VLS_NO_SERVER_RESPONSE = 14;

        /// <summary>
        /// User/machine explicitly excluded
        /// </summary>
        public const int VLS_USER_EXCLUDED = 15;

        /// <summary>
        /// No such client single-host family
        /// </summary>
        public const int VLS_UNKNOWN_SHARED_ID = 16;

        /// <summary>
        /// Cannot broadcast on clients subnet
        /// </summary>
        public const int VLS_NO_RESPONSE_TO_BROADCAST = 17;

        /// <summary>
        /// No license for this feature
        /// </summary>
        public const int VLS_NO_SUCH_FEATURE = 18;

        /// <summary>
        /// Error adding license to complete specified opn
        /// </summary>
        public const int VLS_ADD_LIC_FAILED = 19;

        /// <summary>
        /// Could not delete feature specified
        /// </summary>
        public const int VLS_DELETE_LIC_FAILED = 20;

        /// <summary>
        /// Last update done locally
        /// </summary>
        public const int VLS_LOCAL_UPDATE = 21;

        /// <summary>
        /// Last update done remotely
        /// </summary>
        public const int VLS_REMOTE_UPDATE = 22;

        /// <summary>
        /// Vendorid mismatch
        /// </summary>
        public const int VLS_VENDORIDMISMATCH = 23;

        /// <summary>
        /// Multiple vendorid in use
        /// </summary>
        public const int VLS_MULTIPLE_VENDORID_FOUND = 24;

        /// <summary>
        /// Client server msg mismatch
        /// </summary>
        public const int VLS_BAD_SERVER_MESSAGE = 25;

        /// <summary>
        /// System clock tampered
        /// </summary>
        public const int VLS_CLK_TAMP_FOUND = 26;

        /// <summary>
        /// Application not authorized to perform specified operation
        /// </summary>
        public const int VLS_NOT_AUTHORIZED = 27;

        /// <summary>
        /// Invalid domain name given
        /// </summary>
        public const int VLS_INVALID_DOMAIN = 28;

        /// <summary>
        /// Specified log filename not found
        /// </summary>
        public const int VLS_LOG_FILE_NAME_NOT_FOUND = 34;

        /// <summary>
        /// Could not change log filename
        /// </summary>
        public const int VLS_LOG_FILE_NAME_NOT_CHANGED = 35;

        /// <summary>
        /// Fingerprint mismatch found
        /// </summary>
        public const int VLS_FINGERPRINT_MISMATCH = 36;

        /// <summary>
        /// Trial exhausted
        /// </summary>
        public const int VLS_TRIAL_LIC_EXHAUSTED = 37;

        /// <summary>
        /// No updates so far
        /// </summary>
        public const int VLS_NO_UPDATES_SO_FAR = 38;

        /// <summary>
        /// ALl eligible licenses were released
        /// </summary>
        public const int VLS_ALL_UNITS_RELEASED = 39;

        /// <summary>
        /// Client is in a job queue
        /// </summary>
        public const int VLS_QUEUED_HANDLE = 40;

        /// <summary>
        /// All is well, request satisfied
        /// </summary>
        public const int VLS_ACTIVE_HANDLE = 41;

        /// <summary>
        /// Maybe a wrong handle was given. Client cannot be 
        /// identified with respect to either queue or active pool
        /// </summary>
        public const int VLS_AMBIGUOUS_HANDLE = 42;

        /// <summary>
        /// Too many clients already in queue
        /// </summary>
        public const int VLS_NOMORE_QUEUE_RESOURCES = 43;

        /// <summary>
        /// Cannot find client within pools for this feature
        /// </summary>
        public const int VLS_NO_SUCH_CLIENT = 44;

        /// <summary>
        /// No client rights for this feature to do
        /// the desired operation
        /// </summary>
        public const int VLS_CLIENT_NOT_AUTHORIZED = 45;

        /// <summary>
        /// This error is returned when we are talking to a server
        /// but cannot contact the leader. This will usually timeout
        /// before returning, but no promises.
        /// </summary>
        public const int VLS_LEADER_NOT_PRESENT = 47;

        /// <summary>
        /// Tried to add server to redundant server network but it already exists.
        /// </summary>
        public const int VLS_SERVER_ALREADY_PRESENT = 48;

        /// <summary>
        /// Tried to delete server from redundant server network but it not exist.
        /// </summary>
        public const int VLS_SERVER_NOT_PRESENT = 49;

        /// <summary>
        /// File open failed.
        /// </summary>
        public const int VLS_FILE_OPEN_ERROR = 50;

        /// <summary>
        /// This is returned when we have not called VLSinitialize()
        /// </summary>
        public const int VLS_LIBRARY_NOT_INITIALIZED = 131;

        /// <summary>
        /// Some thread in the system has a lock that wasn't released.
        /// </summary>
        public const int VLS_RESOURCE_LOCK_FAILURE = 133;

        /// <summary>
        /// Great scot -- confused by RPC error.
        /// </summary>
        public const uint LS_NO_NETWORK = 0xC7EF0008;

        /// <summary>
        /// No free light in system.
        /// </summary>
        public const uint LS_NORESOURCES = 0xC7EF0007;

        /// <summary>
        /// The string passed in is too small. Refer it
        /// as this is a severe error possibly chopping off a buffer.
        /// </summary>
        public const uint LS_BUFFER_TOO_SMALL = 0xC7EF000E;

        /// <summary>
        /// The license for this feature is expired.
        /// </summary>
        public const uint LS_LICENSE_EXPIRED = 0xC7EF000D;

        /// <summary>
        /// Stored as a signed int. It is a separate key from the uint LS_LICENSE_EXPIRED entry,
        /// even though it has the same text.
        /// </summary>
        public const int LS_LICENSE_EXPIRED2 = (0 - 939519987);

        /// <summary>
        /// Everything fine. But no more licensing resources.
        /// </summary>
        public const int LS_LICENSE_LIMIT_REACHED = (0 - 939519994);

        #endregion

        /// <summary>
        /// Keys are boxed int or uint constants. A boxed int never equals a boxed uint with the
        /// same bits, so the lookup below tries both types.
        /// </summary>
        private Hashtable errorCodeMessages;

        public SentinelErrorMessage()
        {
            // Hashtable.Add throws on a duplicate key, so every constant added here must have a
            // distinct value of its type.
            errorCodeMessages = new Hashtable();
            errorCodeMessages.Add(LS_SUCCESS, "Successful operation.");
            errorCodeMessages.Add(VLS_NO_LICENSE_GIVEN, "Unable to obtain licensing token for this feature.");
            errorCodeMessages.Add(VLS_APP_UNNAMED, "Feature name or version cannot be NULL.");
            errorCodeMessages.Add(VLS_HOST_UNKNOWN, "Failed to resolve the specified server host.");
            errorCodeMessages.Add(VLS_NO_SERVER_FILE,
                "No FILE giving license server name (Application cannot figure out the license server.");
            errorCodeMessages.Add(VLS_NO_SERVER_RUNNING,
                "Cannot talk to the license server on the specified host. The license server is not running.");
            errorCodeMessages.Add(VLS_APP_NODE_LOCKED,
                "The license file was located but the lock code in the file does not match any of the LOCK CODES available, i.e. wrong license file on the machine.");
            errorCodeMessages.Add(VLS_NO_KEY_TO_RETURN,
                "Attempt to return a non-existent token by the client application.");
            errorCodeMessages.Add(VLS_RETURN_FAILED,
                "Failed to return the token issued for the specified feature.");
            errorCodeMessages.Add(VLS_NO_MORE_CLIENTS, "No more clients exists for this feature.");
            errorCodeMessages.Add(VLS_NO_MORE_FEATURES, "No more features available on license server.");
            errorCodeMessages.Add(VLS_CALLING_ERROR,
                "Error in calling the API function. Check the calling parameters.");
            errorCodeMessages.Add(VLS_INTERNAL_ERROR, "Internal error in SentinelLM.");
            errorCodeMessages.Add(VLS_SEVERE_INTERNAL_ERROR, "Irrecoverable Internal error in SentinelLM.");
            errorCodeMessages.Add(VLS_NO_SERVER_RESPONSE,
                "The license server on the specified host is not responding.");
            errorCodeMessages.Add(VLS_USER_EXCLUDED,
                "This user/machine has been excluded from accessing the specified feature.");
            errorCodeMessages.Add(VLS_UNKNOWN_SHARED_ID, "Unknown shared ID given for the specified feature.");
            errorCodeMessages.Add(VLS_NO_RESPONSE_TO_BROADCAST,
                "Probably no servers are running on this subnet.");
            errorCodeMessages.Add(VLS_NO_SUCH_FEATURE,
                "No license code is available for the specified feature on this host.");
            errorCodeMessages.Add(VLS_ADD_LIC_FAILED,
                "The given license code could not be added to the specified license server.");
            errorCodeMessages.Add(VLS_DELETE_LIC_FAILED,
                "Failed to delete the specified feature from the license server on host.");
            errorCodeMessages.Add(VLS_LOCAL_UPDATE, "Last update was done locally.");
            errorCodeMessages.Add(VLS_REMOTE_UPDATE, "Last update was done by the license server.");
            errorCodeMessages.Add(VLS_VENDORIDMISMATCH,
                "The specified feature is licensed by a different vendor.");
            errorCodeMessages.Add(VLS_MULTIPLE_VENDORID_FOUND,
                "The specified feature is licensed by multiple vendors other than your vendor.");
            errorCodeMessages.Add(VLS_BAD_SERVER_MESSAGE,
                "Could not understand the message received from the license server on the specified host. Client-server version mismatch.");
            errorCodeMessages.Add(VLS_CLK_TAMP_FOUND, "The system clock is tampered.");
            errorCodeMessages.Add(VLS_NOT_AUTHORIZED,
                "You are not authorized to perform the requested operation.");
            errorCodeMessages.Add(VLS_INVALID_DOMAIN,
                "Cannot perform this operation on the domain name specified.");
            errorCodeMessages.Add(VLS_LOG_FILE_NAME_NOT_FOUND,
                "The specified log filename not found on the specified license server host.");
            errorCodeMessages.Add(VLS_LOG_FILE_NAME_NOT_CHANGED,
                "Cannot change the specified log filename on the specified license server host.");
            errorCodeMessages.Add(VLS_FINGERPRINT_MISMATCH,
                "Machine's fingerprint mismatch for this feature.");
            errorCodeMessages.Add(VLS_TRIAL_LIC_EXHAUSTED,
                "The duration of the specified trial license is exhausted.");
            errorCodeMessages.Add(VLS_NO_UPDATES_SO_FAR,
                "No updates have taken place for this feature so far.");
            errorCodeMessages.Add(VLS_ALL_UNITS_RELEASED, "Returned all the tokens for this feature.");
            errorCodeMessages.Add(VLS_QUEUED_HANDLE,
                "The specified client handle is associated with a queued request.");
            errorCodeMessages.Add(VLS_ACTIVE_HANDLE,
                "The specified client handle is associated with an active request.");
            errorCodeMessages.Add(VLS_AMBIGUOUS_HANDLE,
                "Ambiguous client handle! The specified client handle is not associated with any request.");
            errorCodeMessages.Add(VLS_NOMORE_QUEUE_RESOURCES,
                "Queued request denied for this application since the queue is already full.");
            errorCodeMessages.Add(VLS_NO_SUCH_CLIENT,
                "Could not find the specified client for this feature.");
            errorCodeMessages.Add(VLS_CLIENT_NOT_AUTHORIZED,
                "Client not authorized for the specified action for this feature.");
            errorCodeMessages.Add(VLS_LEADER_NOT_PRESENT,
                "Processing not done because current leader is not known.");
            errorCodeMessages.Add(VLS_SERVER_ALREADY_PRESENT,
                "Server already exists in the redundant server pool.");
            errorCodeMessages.Add(VLS_SERVER_NOT_PRESENT,
                "The given server name does not exist in the redundant server pool.");
            errorCodeMessages.Add(VLS_FILE_OPEN_ERROR, "File open error.");
            errorCodeMessages.Add(VLS_LIBRARY_NOT_INITIALIZED,
                "The licensing library is not initialized. To initialize call VLSinitialize.");
            errorCodeMessages.Add(VLS_RESOURCE_LOCK_FAILURE, "Failed to acquire a resource lock.");
            // These four codes are added as uint keys, so a matching int return code is found only
            // through the uint retry in GetErrorMessage.
            errorCodeMessages.Add(LS_NO_NETWORK, "Unable to talk to this host.");
            errorCodeMessages.Add(LS_NORESOURCES,
                "Insufficient system resources are available to complete the request.");
            errorCodeMessages.Add(LS_BUFFER_TOO_SMALL, "Input buffer too small, string may be truncated.");
            errorCodeMessages.Add(LS_LICENSE_EXPIRED,
                "The feature cannot run anymore because the license expiration date has reached. Check your machine's date and contact your vendor.");
            errorCodeMessages.Add(LS_LICENSE_EXPIRED2,
                "The feature cannot run anymore because the license expiration date has reached. Check your machine's date and contact your vendor.");
            errorCodeMessages.Add(LS_LICENSE_LIMIT_REACHED,
                "The licensing system has licensing resources that could satisfy the request, but they are not available at the time of the request.");
        }

        /// <summary>
        /// Never throws. A code with no entry returns "Sentinel Error Code:" followed by the
        /// number.
        /// </summary>
        public string GetErrorMessage(int code)
        {
            try
            {
                var ret = "";
                if (errorCodeMessages.ContainsKey(code))
                {
                    ret = errorCodeMessages[code].ToString();
                }
                else if (errorCodeMessages.ContainsKey(unchecked((uint)code)))
                {
                    ret = errorCodeMessages[unchecked((uint)code)].ToString();
                }
                else
                {
                    ret = "Sentinel Error Code:" + code.ToString();
                }

                return ret;
            }
            catch (System.Exception ex)
            {
                // Guards the lookup and ToString calls, so the caller always receives a string.
                return "Exception Error." + ex.Message;
            }
        }
    }
}

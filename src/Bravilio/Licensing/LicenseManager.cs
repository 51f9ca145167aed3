/*
 * Checks out units of a named license from the license servers configured on the machine, keeps
 * them alive and later releases them. CheckoutAllAvailableLicenses initializes the licensing
 * library and reads the server list through the COM security server object. It then walks each
 * server and each pool on that server, requesting units until the requested total is reached; for
 * some license models it first takes tokens from an "SLM_Pool" bucket. Every granted server handle
 * is recorded under one random caller handle and gets a Timer that drives an Updater to renew it.
 * CheckInLicense takes that caller handle, releases each recorded server handle, disposes its
 * timer and cleans up the library, while the finalizer disposes any timers still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Bravilio.Licensing
{
    public class LicenseManager
    {
        /// <summary>
        /// Caller-facing handle of the most recent checkout; each call to
        /// CheckoutAllAvailableLicenses overwrites it with a new random value.
        /// </summary>
        private int internalHandle;

        /// <summary>
        /// Challenge structure passed by ref to every LSRequest and copied into each Updater; being
        /// static, it is shared by all LicenseManager instances.
        /// </summary>
        private static SLMAPICALLS.CHALLENGE _lschallenge = new SLMAPICALLS.CHALLENGE();
        /// <summary>
        /// Renewal timers keyed by the server license handle that each one renews; Add throws if a
        /// key is already present, and the outer catch in the checkout turns that into ErrorMsg.
        /// </summary>
        private Dictionary<int, Timer> _licenseUpdateTimer = new Dictionary<int, Timer>();

        /// <summary>
        /// Maps a caller handle to every server handle, bucket and feature alike, acquired under
        /// it, so a single CheckInLicense call can release them all.
        /// </summary>
        private Dictionary<int, List<int>> _internalLicenseHandles =
            new Dictionary<int, List<int>>();

        public LicenseManager()
        {
        }

        /// <summary>
        /// Disposes every renewal timer so no further renewals fire; any exception is swallowed
        /// because an exception escaping a finalizer would terminate the process.
        /// </summary>
        ~LicenseManager()
        {
            try
            {
                foreach (var key in _licenseUpdateTimer.Keys)
                {
                    _licenseUpdateTimer[key].Dispose();
                }

                _licenseUpdateTimer.Clear();
                _internalLicenseHandles.Clear();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Checkout units of the requested license.
        /// </summary>
        public void CheckoutAllAvailableLicenses(string licenseName, uint unitRequested, out int lsReturnhandle,
            out uint availableUnits, out string ErrorMsg)
        {
            // The out parameters are set before any early return, so callers always receive a
            // defined message, handle and unit count.
            ErrorMsg = string.Empty;
            lsReturnhandle = 0;

            var retVal = 0;
            var licenseHandle = 0;
            availableUnits = 0;

            Interop.SECSERVEROBJECTLib.SecServer server = null;
            var errorMsgs = new SentinelErrorMessage();
            try
            {
                if (string.IsNullOrEmpty(licenseName))
                {
                    ErrorMsg = "License Name cannot be empty.";
                    return;
                }

                // The library must be initialized before any other licensing call; a nonzero code
                // is turned into a message through SentinelErrorMessage.
                retVal = SLMAPICALLS.VLSinitialize();
                if (retVal != 0)
                {
                    ErrorMsg = errorMsgs.GetErrorMessage(retVal);
                    return;
                }

                var random = new Random();
                // The caller handle comes from Random.Next, a non-negative int that is not a
                // server handle; CheckInLicense looks it up in _internalLicenseHandles.
                internalHandle = random.Next();
                lsReturnhandle = internalHandle;


                SLMAPICALLS.VLSerrorHandle(0);
                SLMAPICALLS.VLSdisableLocalRenewal();

                // reqUnits keeps the original total, while unitRequested is reused as the amount
                // still missing for the current server.
                var reqUnits = unitRequested;

                uint acquiredTokens = 0;


                server = new Interop.SECSERVEROBJECTLib.SecServer();
                if (server == null)
                {
                    ErrorMsg =
                        "Failed to load Security server. Make sure you have registered the strgxi.dll on your machine.\n";
                    return;
                }

                Interop.SECSERVEROBJECTLib.ICSSCommute commute = (Interop.SECSERVEROBJECTLib.ICSSCommute)server;

                string forceServers;
                // The result is a comma-separated list of server endpoints; an empty or null list
                // ends the checkout with a message.
                var serverlist = commute.GetConfiguredServerList(out forceServers);

                if (string.IsNullOrEmpty(serverlist))
                {
                    ErrorMsg = "No configured servers in the machine.";
                    return;
                }

                // Entries are split on commas without trimming, so each piece is passed to
                // VLSsetContactServer exactly as written.
                var serverlists = serverlist.Split(',').ToList();

                foreach (var server_endpoint in serverlists)
                {
                    if (acquiredTokens >= reqUnits)
                    {
                        break;
                    }


                    // For example, with 10 units requested and 4 already acquired, 6 are asked of
                    // this server.
                    unitRequested = reqUnits - acquiredTokens;
                    {
                        // This selects the server used by the following library calls; if it
                        // fails, the loop moves on to the next endpoint without recording a
                        // message.
                        retVal = SLMAPICALLS.VLSsetContactServer(server_endpoint);
                        if (retVal == 0)
                        {
                            var defaultpool = "Default";
                            var version = "";
                            var poolList = new List<string>();
                            // Collect list of pools in the license server
                            var RecdBuf = new StringBuilder(300);
                            var NonRecdBuf = new StringBuilder(300);
                            // The versions of the "SLM_Pool" feature serve as pool names, returned
                            // as a comma list in a buffer of at most 300 characters; an empty
                            // result means only the "Default" pool is tried.
                            retVal = SLMAPICALLS.VLSgetVersions("SLM_Pool", 300, RecdBuf, NonRecdBuf);
                            if (retVal == 0)
                            {
                                version = RecdBuf.ToString();
                                if (string.IsNullOrEmpty(version))
                                {
                                    poolList.Add(defaultpool);
                                }
                                else
                                {
                                    poolList = version.Split(',').ToList();
                                }


                                foreach (var item in poolList)
                                {
                                    //check for request is met

                                    if (acquiredTokens == reqUnits)
                                    {
                                        break;
                                    }


                                    var licenseSystem = "";
                                    var usageInfo = "SLM - Belnelia";
                                    var pool = item;
                                    var comment = "Bravilio.Licensing check OUT";


                                    //if its default pool get it empty
                                    if (string.Compare(pool, defaultpool, StringComparison.InvariantCultureIgnoreCase) ==
                                        0)
                                    {
                                        // The default pool is matched case-insensitively and
                                        // passed to the API as an empty string.
                                        pool = "";
                                    }


                                    var feature_info = new SLMAPICALLS.VLSFeatureInfo();
                                    // structSz must hold the marshalled size of the structure
                                    // before it is passed to VLSgetFeatureInfo.
                                    feature_info.structSz = Marshal.SizeOf(feature_info);

                                    // On failure, ErrorMsg is replaced rather than appended to,
                                    // and the next pool is tried.
                                    retVal = SLMAPICALLS.VLSgetFeatureInfo(licenseName, pool, 0, "", ref feature_info);
                                    if (retVal != 0)
                                    {
                                        ErrorMsg = errorMsgs.GetErrorMessage(retVal);
                                        continue;
                                    }

                                    int unitsPerToken = 0;
                                    // vendor_info is read at fixed character positions; TryParse
                                    // leaves 0 for non-numeric text, but Substring throws if the
                                    // string is shorter than the slice, which ends the whole
                                    // checkout through the outer catch.
                                    int.TryParse(feature_info.vendor_info.Substring(30, 2), out unitsPerToken);

                                    int unitsgovernedtype = 0;
                                    int.TryParse(feature_info.vendor_info.Substring(15, 3), out unitsgovernedtype);

                                    int licensemodel = 0;
                                    int.TryParse(feature_info.vendor_info.Substring(0, 2), out licensemodel);
                                    int minNoOfTokens = 0;

                                    // Where minNoOfTokens is read from depends on licensemodel: 2
                                    // and 3 use one slice, 4 uses another, and any other value
                                    // leaves 0, so the bucket step is skipped.
                                    if (2 == licensemodel || 3 == licensemodel)
                                    {
                                        int.TryParse(feature_info.vendor_info.Substring(4, 2), out minNoOfTokens);
                                    }
                                    else if (4 == licensemodel)
                                    {
                                        int.TryParse(feature_info.vendor_info.Substring(9, 3), out minNoOfTokens);
                                    }


                                    // When each unit needs minNoOfTokens tokens, those tokens are
                                    // checked out from the SLM_Pool bucket of the same pool before
                                    // the feature itself is requested.
                                    if (minNoOfTokens > 0)
                                    {
                                        var feature_info2 = new SLMAPICALLS.VLSFeatureInfo();
                                        feature_info2.structSz = Marshal.SizeOf(feature_info2);

                                        var retVal2 = SLMAPICALLS.VLSgetFeatureInfo("SLM_Pool", pool, 0, "",
                                            ref feature_info2);
                                        if (retVal2 != 0)
                                        {
                                            ErrorMsg += "Cound not get token info from bucket: " +
                                                        errorMsgs.GetErrorMessage(retVal2);
                                            continue;
                                        }


                                        // Free tokens are the bucket's num_licenses minus
                                        // lic_from_free_pool and lic_from_resv.
                                        var tokensAvailable = feature_info2.num_licenses -
                                                              feature_info2.lic_from_free_pool -
                                                              feature_info2.lic_from_resv;

                                        // For example, 5 units at 3 tokens each need 15 tokens; if
                                        // only 10 are free, unitRequested drops to 10 / 3 = 3 and
                                        // 10 tokens are requested.
                                        uint tokencheckout = unitRequested * (uint)minNoOfTokens;

                                        if (tokencheckout > tokensAvailable)
                                        {
                                            var availTokens = tokensAvailable / minNoOfTokens;
                                            unitRequested = (uint)availTokens;
                                            tokencheckout = (uint)tokensAvailable;
                                        }

                                        // Check out from bucket

                                        var retVallsbucket = SLMAPICALLS.LSRequest(licenseSystem, usageInfo, "SLM_Pool",
                                            pool, ref tokencheckout, comment, ref _lschallenge, ref licenseHandle);
                                        // If the bucket checkout fails, the feature request for
                                        // this pool is skipped as well.
                                        if (retVallsbucket != 0)
                                        {
                                            ErrorMsg = ErrorMsg + "Cound not check out tokens from bucket: " +
                                                       errorMsgs.GetErrorMessage(retVallsbucket);
                                            continue;
                                        }

                                        // The bucket handle is recorded under the caller handle so
                                        // that CheckInLicense releases it together with the
                                        // feature handles.
                                        if (_internalLicenseHandles.ContainsKey(lsReturnhandle))
                                        {
                                            _internalLicenseHandles[lsReturnhandle].Add(licenseHandle);
                                        }
                                        else
                                            _internalLicenseHandles.Add(lsReturnhandle,
                                                new List<int>() {licenseHandle});

                                        // Renewal fires at 80% of key_life_time, which is taken as
                                        // seconds; for example, 300 gives 240, so the timer runs
                                        // every 240000 ms. The library's own timer is disabled so
                                        // that only this Timer renews the handle.
                                        var time = Convert.ToInt32(feature_info.key_life_time * 0.8);
                                        var belMilleconds = (time * 1000);
                                        SLMAPICALLS.VLSdisableAutoTimer(licenseHandle, 0);

                                        // The Updater receives the token count actually requested
                                        // and its own copy of the challenge structure.
                                        var bucketUpdater = new Updater(licenseHandle, tokencheckout,
                                            _lschallenge);
                                        TimerCallback bucketTimerCallback =
                                            new TimerCallback(bucketUpdater.CallUpdate);
                                        var bucketTimer = new Timer(bucketTimerCallback, licenseHandle.ToString(),
                                            belMilleconds, belMilleconds);
                                        _licenseUpdateTimer.Add(licenseHandle, bucketTimer);
                                    }


                                    // At this point unitRequested may already have been lowered by
                                    // the bucket step.
                                    var unitsToRequest = unitRequested;


                                    // The request is capped at the feature's free units; for
                                    // example, if 6 are wanted and 4 are free, 4 are requested.
                                    var tokensinloadbalancer =
                                        (uint) (feature_info.num_licenses - feature_info.lic_from_free_pool -
                                                feature_info.lic_from_resv);

                                    if (tokensinloadbalancer < unitsToRequest)
                                        unitsToRequest = tokensinloadbalancer;



                                    // The amount is passed by reference, so after the call
                                    // unitsToRequest holds what was actually granted, and that
                                    // amount is counted.
                                    retVal = SLMAPICALLS.LSRequest(licenseSystem, usageInfo, licenseName, pool,
                                        ref unitsToRequest, comment, ref _lschallenge, ref licenseHandle);

                                    // A failed request appends its message to ErrorMsg and moves
                                    // on to the next pool; units already acquired are kept.
                                    if (retVal != 0)
                                    {
                                        ErrorMsg = ErrorMsg + errorMsgs.GetErrorMessage(retVal);
                                        continue;
                                    }


                                    //Enough Units are avaliable
                                    acquiredTokens += unitsToRequest;
                                    // availableUnits always reports the running total granted
                                    // across all servers and pools.
                                    availableUnits = acquiredTokens;

                                    if (_internalLicenseHandles.ContainsKey(lsReturnhandle))
                                    {
                                        _internalLicenseHandles[lsReturnhandle].Add(licenseHandle);
                                    }
                                    else
                                        _internalLicenseHandles.Add(lsReturnhandle, new List<int>() {licenseHandle});

                                    // The feature handle is renewed on the same 80% schedule as
                                    // the bucket handle.
                                    var time2 = Convert.ToInt32(feature_info.key_life_time * 0.8);
                                    var belMilleconds2 = (time2 * 1000);
                                    SLMAPICALLS.VLSdisableAutoTimer(licenseHandle, 0);

                                    var featureUpdater = new Updater(licenseHandle, unitsToRequest,
                                        _lschallenge);
                                    TimerCallback featureTimerCallback =
                                        new TimerCallback(featureUpdater.CallUpdate);
                                    var featureTimer = new Timer(featureTimerCallback, licenseHandle.ToString(),
                                        belMilleconds2, belMilleconds2);
                                    _licenseUpdateTimer.Add(licenseHandle, featureTimer);


                                    // Stops the pool loop once the total is met; the check at the
                                    // top of the server loop then ends the outer loop.
                                    if (acquiredTokens >= reqUnits)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the checkout, but handles and timers added before it stay
                // recorded, so CheckInLicense can still release them.
                Console.WriteLine("Bad thing happened {0}\n", ex.Message);
                ErrorMsg = "Bad thing happened {0}\n" + ex.Message;
            }
            finally
            {
                {
                    server = null;
                }
            }
        }


        /// <summary>
        /// Check in licenses
        /// </summary>
        /// <param name="licenseHandle"></param>
        public void CheckInLicense(int licenseHandle, out string error)
        {
            try
            {
                var errorMsgs = new SentinelErrorMessage();
                var comment = "Bravilio.Licensing check IN";
                var count = UInt32.MaxValue;
                error = "";
                // A known caller handle releases every server handle recorded under it; any other
                // value is released directly as a server handle.
                if (_internalLicenseHandles.ContainsKey(licenseHandle))
                {
                    foreach (var handle in _internalLicenseHandles[licenseHandle])
                    {
                        var relRet = SLMAPICALLS.LSRelease(handle, count, comment);
                        // The first failed release returns at once, so later handles, their timers
                        // and the library cleanup are not reached.
                        if (relRet != 0)
                        {
                            error = errorMsgs.GetErrorMessage(relRet);
                            return;
                        }

                        // The timer is disposed only after a successful release, so renewals stop
                        // for a handle that has been released.
                        if (_licenseUpdateTimer.ContainsKey(handle))
                        {
                            _licenseUpdateTimer[handle].Dispose();
                            _licenseUpdateTimer.Remove(handle);
                        }
                    }
                }
                else
                {
                    var retVal = SLMAPICALLS.LSRelease(licenseHandle, count, comment);
                    if (retVal != 0)
                    {
                        error = errorMsgs.GetErrorMessage(retVal);
                        return;
                    }
                }

                {
                    // Cleanup runs only after all releases succeed, and its error message
                    // overwrites the error value.
                    var retVal = SLMAPICALLS.VLScleanup();
                    if (retVal != 0)
                    {
                        error = errorMsgs.GetErrorMessage(retVal);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }
    }
}

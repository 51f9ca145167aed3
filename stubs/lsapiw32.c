/* Stand-in for the Sentinel LM client library (lsapiw32) and a license server that holds no
 * licences, built by gcc into liblsapiw32.so (stubs/lsapiw32.targets). It never grants a unit:
 * every feature is refused with 18 (VLS_NO_SUCH_FEATURE) and every renewal or release finds no
 * token, 7 (VLS_NO_KEY_TO_RETURN), whatever the input. */

#define VLS_NO_KEY_TO_RETURN 7
#define VLS_NO_SUCH_FEATURE 18

int VLSinitialize(void) { return 0; }

int VLSerrorHandle(int state) { return 0; }

int VLSdisableLocalRenewal(void) { return 0; }

int VLSsetContactServer(const char *serverName) { return 0; }

int VLSdisableAutoTimer(int licenseHandle, int state) { return 0; }

int VLScleanup(void) { return 0; }

/* Only the Default pool exists, so the list of pools is empty. */
int VLSgetVersions(const char *featureName, int bufferSize, char *versionList, char *nonVersionList)
{
    if (bufferSize > 0)
        versionList[0] = '\0';
    return 0;
}

int VLSgetFeatureInfo(const char *featureName, const char *version, int featureIndex,
                      const char *unitName, void *featureInfo)
{
    return VLS_NO_SUCH_FEATURE;
}

int LSRequest(const char *licenseSystem, const char *usageInfo, const char *featureName,
              const char *version, unsigned int *unitsRequested, const char *comment,
              void *challenge, int *licenseHandle)
{
    return VLS_NO_SUCH_FEATURE;
}

int LSUpdate(int licenseHandle, unsigned int units, int *returnHandle, const char *comment,
             void *challenge)
{
    return VLS_NO_KEY_TO_RETURN;
}

int LSRelease(int licenseHandle, unsigned int units, const char *comment)
{
    return VLS_NO_KEY_TO_RETURN;
}

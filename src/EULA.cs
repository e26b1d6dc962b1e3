/*
 * Records and checks acceptance of the license agreement as a string "Version" value under
 * EULA_REGISTRY_PATH in the current user's registry hive. IsEulaAccepted reads that value and
 * compares it with EULA_NEWEST_VERSION; EulaAccepted writes the newest version, and
 * EulaRegistryClear overwrites it with "0".
 */
using System;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static AU3500_FWUpdater.Config;

namespace AU3500_FWUpdater
{
    public class EULA
    {
        public EULA()
        {
        }
        public bool IsEulaAccepted()
        {
            // CreateSubKey opens the key or creates an empty one, so a missing key reads as not
            // accepted instead of throwing.
            var registryKey = Registry.CurrentUser.CreateSubKey(EULA_REGISTRY_PATH);
            object value = registryKey.GetValue("Version");
            if (value != null)
            {
                // The comparison is on text, so the stored string must match EULA_NEWEST_VERSION
                // exactly.
                if (value.ToString() == EULA_NEWEST_VERSION)
                {
                    return true;
                }
            }

            return false;
        }
        public void EulaAccepted()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EULA_REGISTRY_PATH))
                {
                    if (key != null)
                    {
                        object version = key.GetValue("Version");
                        // Both sides are parsed as floats; a non-numeric stored value throws, is
                        // caught below, and leaves the registry unchanged.
                        if (version == null || (float.Parse(version.ToString()) != float.Parse(EULA_NEWEST_VERSION)))
                        {
                            key.SetValue("Version", EULA_NEWEST_VERSION, RegistryValueKind.String);
                            Config.Log("EULA v" + EULA_NEWEST_VERSION + " accepted.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers cannot tell whether acceptance was stored.
                Config.Log("Could not write to the registry: " + ex.Message);
            }
        }

        // Helper function to clear registry
        public void EulaRegistryClear()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EULA_REGISTRY_PATH))
                {
                    if (key != null)
                    {
                        key.SetValue("Version", "0", RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                Config.Log("Could not clear the registry: " + ex.Message);
            }
        }
    }
}

/*
 * Reads and writes the notifier's per-user settings as string values under one HKCU key. The key
 * path and value names come from ConfigurationTools. The read methods open the key, parse the
 * value, and fall back to a default when the key or value is missing: off for permission and
 * experiment, on for HTTPS, and not done for the first-time message. The HTTPS setters first
 * create the key through SetFarm2NotifRegistry, which sends a stats event only when it actually
 * creates the key. SetFirstTimeDoneComplete writes only if the key already exists.
 */
using System;
using Microsoft.Win32;
using Farm2TaskbarNotifier.Configuration;

namespace Farm2TaskbarNotifier.Tools
{
    class RegistryTools
    {
        /// <summary>
        /// These fields are set once, when the class is first used, so later runtime changes to the
        /// constants do not reach them.
        /// </summary>
        private static string PATH_REGISTRY_NOTIFICATION = ConfigurationTools.GetNotifAppRedgKeyPath();
        private static string KEY_REGISTRY_NOTIF_PERMISSION = ConfigurationTools.GetNotifAppRedgKey_SubkeyPERM();
        private static string KEY_REGISTRY_HTTPS_BY_DEFAULT = ConfigurationTools.GetNotifAppRedgKey_SubkeyHBD();
        private static string KEY_REGISTRY_FIRST_TIME_MSG = ConfigurationTools.GetNotifAppRedgKey_SubkeyFirstTime();
        private static string KEY_REGISTRY_NOTIF_EXPERIMENT = ConfigurationTools.GetNotifAppRedgKey_SubkeyEXP();

        public static bool IsNotifRegistrySet()
        {
            // Opens the key only to test whether it exists; a missing key returns null.
            return getNotificationRegistryKey() != null;
        }

        public static void SetFarm2NotifRegistry()
        {
            if (!IsNotifRegistrySet())
            {
                // CreateSubKey also creates any missing parent keys. The handle is closed at once
                // because callers reopen the key.
                Registry.CurrentUser.CreateSubKey(PATH_REGISTRY_NOTIFICATION).Close();
                // Runs only when the key was absent, so the event is sent once for each newly
                // created key.
                Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT, "notif_registered", null, null, null, 0);
            }
        }

        /// <summary>
        /// Builds a new security descriptor that grants the current domain user WriteKey on this
        /// key alone, with no inheritance or propagation, and applies it to rk. A null rk is
        /// ignored.
        /// </summary>
        private static void setRegistryAccessPermissions(Microsoft.Win32.RegistryKey rk)
        {
            if (rk != null)
            {
                System.Security.AccessControl.RegistrySecurity rs = new System.Security.AccessControl.RegistrySecurity();

                rs.AddAccessRule(new System.Security.AccessControl.RegistryAccessRule(
                    Environment.UserDomainName + "\\" + Environment.UserName,
                    System.Security.AccessControl.RegistryRights.WriteKey,
                    System.Security.AccessControl.InheritanceFlags.None,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow));

                rk.SetAccessControl(rs);
            }
        }

        private static RegistryKey getNotificationRegistryKey()
        {
            // Opens the key writable (second argument true), so one handle serves both reads and
            // SetValue. Returns null when the key does not exist.
            return Registry.CurrentUser.OpenSubKey(PATH_REGISTRY_NOTIFICATION, true);
        }

        public static bool NotifPermissionEnabled()
        {
            int hasPermission = 0;

            RegistryKey rk = getNotificationRegistryKey();

            if (rk != null)
            {
                // This class stores its values as strings, and the cast expects that type. A
                // missing value yields null.
                string val = (string)rk.GetValue(KEY_REGISTRY_NOTIF_PERMISSION);
                if (val != null)
                {
                    // Only the exact integer 1 turns permission on: "1" gives true, while "0", "2"
                    // or "yes" give false.
                    return int.TryParse(val, out hasPermission) && hasPermission == 1;
                }
            }

            // Reached when the key or value is missing. hasPermission is still 0 here, so the
            // result is false.
            return hasPermission == 1;
        }

        public static bool NotifExperimentEnabled()
        {
            int experimentVariant = 0;

            RegistryKey rk = getNotificationRegistryKey();

            if (rk != null)
            {
                string val = (string)rk.GetValue(KEY_REGISTRY_NOTIF_EXPERIMENT);
                if (val != null)
                {
                    // Follows the same rule as permission: only "1" returns true.
                    return int.TryParse(val, out experimentVariant) && experimentVariant == 1;
                }
            }

            return experimentVariant == 1;
        }

        public static bool ShouldUseHTTPS()
        {
            // Starts at 1, so a missing key or value means HTTPS.
            int useHTTPS = 1;

            RegistryKey rk = getNotificationRegistryKey();

            if (rk != null)
            {
                string val = (string)rk.GetValue(KEY_REGISTRY_HTTPS_BY_DEFAULT);
                if (val != null)
                {
                    // A value that is present but does not parse, such as "abc", makes TryParse
                    // set useHTTPS to 0 and return false. That selects HTTP rather than the
                    // default.
                    return int.TryParse(val, out useHTTPS) && useHTTPS == 1;
                }
            }

            return useHTTPS == 1;
        }

        public static void EnableHTTPS()
        {
            // Makes sure the key exists, so the reopen below finds it and the value gets written.
            SetFarm2NotifRegistry();

            RegistryKey rk = getNotificationRegistryKey();
            if (rk != null)
            {
                rk.SetValue(KEY_REGISTRY_HTTPS_BY_DEFAULT, "1");
            }
        }

        public static void EnableHTTP()
        {
            SetFarm2NotifRegistry();

            RegistryKey rk = getNotificationRegistryKey();
            if (rk != null)
            {
                // Stored as the string "0", which ShouldUseHTTPS parses as HTTP.
                rk.SetValue(KEY_REGISTRY_HTTPS_BY_DEFAULT, "0");
            }
        }

        public static bool FirstTimeMessageDone()
        {
            //Environment should support first time message
            if (!ConfigurationTools.EnabledFirstTimeMessage())
                return true;

            string firstTimeMessageDone = "false";

            RegistryKey rk = getNotificationRegistryKey();

            if (rk != null)
            {
                string val = (string)rk.GetValue(KEY_REGISTRY_FIRST_TIME_MSG);
                if (val != null)
                {
                    // The comparison is case-sensitive, so only "true" counts as done and "True"
                    // reads as not done.
                    return val == "true";
                }
            }

            return firstTimeMessageDone == "true";
        }

        public static void SetFirstTimeDoneComplete()
        {
            // Unlike the HTTPS setters, this does not create the key. If the key is absent,
            // nothing is written and no stats event is sent.
            RegistryKey rk = getNotificationRegistryKey();

            if (rk != null)
            {
                rk.SetValue(KEY_REGISTRY_FIRST_TIME_MSG, "true");
                // Sent only after the value has been written.
                Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT, "notif_enabled", "greet_complete", null, null, 0);
            }
        }
    }
}

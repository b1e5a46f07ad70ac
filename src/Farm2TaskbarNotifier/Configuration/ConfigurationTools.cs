/*
 * Serves production settings from NotifConfigurationConstants through static getters, so callers
 * never read the prod_ fields directly. The two endpoint getters ask RegistryTools.ShouldUseHTTPS
 * on every call, so the URL scheme follows the registry value at that moment. The other getters
 * return their constant as is. RegistryTools takes its key path and value names from here when its
 * static fields are initialized.
 */
using Farm2TaskbarNotifier.Tools;

namespace Farm2TaskbarNotifier.Configuration
{
    class ConfigurationTools
    {
        /// <summary>
        /// Chooses between the HTTPS and HTTP form of the notification data URL prefix. Both
        /// prefixes end with an open query parameter, so a caller appends its value directly.
        /// </summary>
        public static string GetELBEndpointURL()
        {
            if (Tools.RegistryTools.ShouldUseHTTPS())
                return NotifConfigurationConstants.prod_elbURL_HTTPS_PREFIX;
            else
                return NotifConfigurationConstants.prod_elbURL_HTTP_PREFIX;
        }

        /// <summary>
        /// Reads the registry on each call, the same way GetELBEndpointURL does.
        /// </summary>
        public static string GetStatsEndpointURL()
        {
            if (Tools.RegistryTools.ShouldUseHTTPS())
                return NotifConfigurationConstants.prod_STATS_URL_HTTPS;
            else
                return NotifConfigurationConstants.prod_STATS_URL_HTTP;
        }

        /// <summary>
        /// Returns the same path as GetNotifAppRedgKeyPath, so Tools reads UID and PID from the
        /// same key that holds the notifier's own values.
        /// </summary>
        public static string GetAirAppRedgKeyPath()
        {
            return NotifConfigurationConstants.prod_AIR_APP_KEY;
        }

        public static string GetNotifAppRedgKeyPath()
        {
            return NotifConfigurationConstants.prod_NOTIF_APP_KEY;
        }

        public static string GetNotifAppRedgKey_SubkeyPERM()
        {
            return NotifConfigurationConstants.prod_NOTIF_REGKEY_VALUE_PERM;
        }

        public static string GetNotifAppRedgKey_SubkeyHBD()
        {
            return NotifConfigurationConstants.prod_NOTIF_REGKEY_VALUE_HTTPS_BY_DEF;
        }

        public static string GetNotifAppRedgKey_SubkeyFirstTime()
        {
            return NotifConfigurationConstants.prod_NOTIF_REGKEY_FIRST_TIME_MSG_SEEN;
        }

        /// <summary>
        /// When this is false, RegistryTools.FirstTimeMessageDone returns true at once without
        /// reading the registry.
        /// </summary>
        public static bool EnabledFirstTimeMessage()
        {
            return NotifConfigurationConstants.prod_ENABLE_FIRST_TIME_MSG;
        }

        /// <summary>
        /// Returns the polltimer interval in millisecons (in time it needs to be checked up on the server again)
        /// </summary>
        /// <param name="variant">Differnet fetching variant interval</param>
        /// <returns>interval in ms</returns>
        public static int GetEnvPolltimerInterval(int variant)
        {
            // Only variant 2 selects 86400000 ms (24 hours). Any other value, including 0 or a
            // negative number, falls back to 43200000 ms (12 hours).
            if(variant == 2)
                return NotifConfigurationConstants.prod_POLLTIMER_INTERVAL_VAR_2;
            else
                return NotifConfigurationConstants.prod_POLLTIMER_INTERVAL;
        }

        public static int GetEnvFirsttimerInterval()
        {
            return NotifConfigurationConstants.prod_FIRSTTIMER_INTERVAL;
        }

        public static string GetClickTrackingURLPrefix()
        {
            return NotifConfigurationConstants.prod_CLICK_TRACKING_URL_PREFIX;
        }

        public static string GetZDCClickTrackingURL()
        {
            return NotifConfigurationConstants.prod_CLICK_TRACKING_URL_PREFIX_ZDC;
        }

        public static string GetNotifAppRedgKey_SubkeyEXP()
        {
            return NotifConfigurationConstants.prod_NOTIF_REGKEY_VALUE_EXP;
        }

        /// <summary>
        /// The HKLM path that Tools.GetLoggedOnUser reads.
        /// </summary>
        public static string GetLogonUserKey()
        {
            return NotifConfigurationConstants.prod_LOGON_USER_CONTEXT_KEY;
        }
    }
}

namespace Farm2TaskbarNotifier.Configuration
{
    /// <summary>
    /// The fields are mutable statics, not const. The stage_ and prod_ sets mirror each other, and
    /// ConfigurationTools picks the prod_ ones.
    /// </summary>
    class NotifConfigurationConstants
    {
        //STAGE
        public static string stage_elbURL_HTTP_PREFIX = "http://dp-notif.farm2.games.example/v1/notifdata/?zid=";
        public static string stage_elbURL_HTTPS_PREFIX = "https://dp-notif.farm2.games.example/v1/notifdata/?zid=";
        public static string stage_STATS_URL_HTTP = "https://fb-feature09-usw2-farm2-dev-7.farm2.games.example/record_air_stats.php";
        public static string stage_STATS_URL_HTTPS = "https://fb-feature09-usw2-farm2-dev-7.farm2.games.example/record_air_stats.php";
        public static string stage_AIR_APP_KEY = "Software\\Farm2Desktop"; //uses the air app location to save stuff
        public static string stage_NOTIF_APP_KEY = "Software\\Farm2Desktop"; //uses the air app location to save stuff
        public static string stage_NOTIF_REGKEY_VALUE_PERM = "FARM2NOTIF_PERM"; //key-value pair if permission is set - to get back registry data
        public static string stage_NOTIF_REGKEY_VALUE_HTTPS_BY_DEF = "FARM2NOTIF_HTTPS_BD"; //key-value pair if HTTPS by default
        public static string stage_NOTIF_REGKEY_FIRST_TIME_MSG_SEEN = "FARM2NOTIF_FTM";
        public static string stage_NOTIF_REGKEY_VALUE_EXP = "FARM2NOTIF_EXP"; // experiment key
        public static int stage_POLLTIMER_INTERVAL = 30000;
        public static int stage_FIRSTTIMER_INTERVAL = 6000;
        public static bool stage_ENABLE_FIRST_TIME_MSG = true;
        public static string stage_CLICK_TRACKING_URL_PREFIX = "https://apps.facebook.com/farm_two_f_nine/?source=air_notif&aff=airnotif_";
        public static string stage_CLICK_TRACKING_URL_PREFIX_ZDC = "https://portal.games.example/play/farm_two_r_two/?source=air_notif&aff=airnotif_";

        //PROD
        public static string prod_elbURL_HTTP_PREFIX = "http://farm2-desktop-notification.farm2.games.example/v1/notifdata/?zid=";
        /// <summary>
        /// Both prefixes end in "?zid=", so the player ID is appended without a separator.
        /// </summary>
        public static string prod_elbURL_HTTPS_PREFIX = "https://farm2-desktop-notification.farm2.games.example/v1/notifdata/?zid=";
        public static string prod_STATS_URL_HTTP = "https://fb1.farm2.games.example/record_air_stats.php";
        public static string prod_STATS_URL_HTTPS = "https://fb1.farm2.games.example/record_air_stats.php";
        /// <summary>
        /// The AIR and notifier keys share one path under HKCU. The notifier flags therefore sit
        /// next to the UID and PID values that Tools reads.
        /// </summary>
        public static string prod_AIR_APP_KEY = "Software\\Farm2Desktop"; //uses the air app location to save stuff
        public static string prod_NOTIF_APP_KEY = "Software\\Farm2Desktop"; //uses the air app location to save stuff
        /// <summary>
        /// PERM, HTTPS_BD and EXP are stored as strings and parsed as int, with "1" meaning on. FTM
        /// is stored as the exact string "true".
        /// </summary>
        public static string prod_NOTIF_REGKEY_VALUE_PERM = "FARM2NOTIF_PERM"; //key-value pair if permission is set - to get back registry data
        public static string prod_NOTIF_REGKEY_VALUE_HTTPS_BY_DEF = "FARM2NOTIF_HTTPS_BD"; //key-value pair if HTTPS by default
        public static string prod_NOTIF_REGKEY_FIRST_TIME_MSG_SEEN = "FARM2NOTIF_FTM";
        public static string prod_NOTIF_REGKEY_VALUE_EXP = "FARM2NOTIF_EXP"; // experiment key
        /// <summary>
        /// Intervals are in milliseconds: 12 × 60 × 60 × 1000 = 43200000.
        /// </summary>
        public static int prod_POLLTIMER_INTERVAL = 43200000; //every 12 hours
        public static int prod_POLLTIMER_INTERVAL_VAR_2 = 86400000; //every 24 hours (test variant experiment)
        /// <summary>
        /// 15 × 60 × 1000 = 900000 ms.
        /// </summary>
        public static int prod_FIRSTTIMER_INTERVAL = 900000; //every 15 mins
        public static bool prod_ENABLE_FIRST_TIME_MSG = true;
        /// <summary>
        /// Both click prefixes end in "aff=airnotif_", so a suffix is appended to complete the
        /// value.
        /// </summary>
        public static string prod_CLICK_TRACKING_URL_PREFIX = "https://apps.facebook.com/farmville-two/?source=air_notif&aff=airnotif_";
        public static string prod_CLICK_TRACKING_URL_PREFIX_ZDC = "https://portal.games.example/play/farmville-two/?source=air_notif&aff=airnotif_";

        /// <summary>
        /// GetLoggedOnUser opens this path under HKLM, not HKCU.
        /// </summary>
        public static string prod_LOGON_USER_CONTEXT_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

        /// <summary>
        /// The values run opposite to the name suffix: SMALLTEXT maps to the largest size, 20, and
        /// LARGETEXT to the smallest, 13.
        /// </summary>
        public static int NOTIF_TITLE_SIZE_SMALLTEXT = 20; //20 px
        public static int NOTIF_TITLE_SIZE_MEDIUMTEXT = 16; //16 px
        public static int NOTIF_TITLE_SIZE_LARGETEXT = 13; //13 px

        #region FIRST_TIME_MSG
        public static string FIRST_GREET_TITLE = "All set!";
        public static string FIRST_GREET_SUBTITLE = "Your are now ready to get latest updates from FarmVille 2!";
        public static string INFO_BOX_MESSAGE_TITLE = "About - Farm 2 Notifications";
        public static string INFO_BOX_MESSAGE_BODY = "Farm 2 Notifications keeps you posted on the latest updates, upcoming features & more in FarmVille 2!";
        #endregion

        /// <summary>
        /// encryptText appends this after the player ZID when salting is requested. Changing it
        /// changes every hash produced that way.
        /// </summary>
        public static string NOTIF_REWARD_SYMMETRIC_KEY = "<REWARD_SYMMETRIC_KEY>";
    }
}

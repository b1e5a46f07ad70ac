/*
 * Holds the default action name that RegistryTools passes to Tools.ThrowStats.
 */
namespace Farm2TaskbarNotifier.Configuration
{
    class StatsConstants
    {
        public static string STAT_ACTION_DEFAULT = "stat_client";
    }
}

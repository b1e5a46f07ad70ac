// Stand-in for RESTfulAction's RegistryExtensions, with only what Tools calls: it opens a
// registry hive in the 32-bit or 64-bit view through .NET's own RegistryKey.OpenBaseKey.
using Microsoft.Win32;

namespace RESTfulAction
{
    public static class RegistryExtensions
    {
        public enum RegistryHiveType
        {
            X86,
            X64
        }

        public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryHiveType type)
        {
            return RegistryKey.OpenBaseKey(hive, type == RegistryHiveType.X64 ? RegistryView.Registry64 : RegistryView.Registry32);
        }
    }
}

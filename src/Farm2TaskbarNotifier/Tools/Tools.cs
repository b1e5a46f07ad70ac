/*
 * Static helpers for console logging, for reading the last logged-on user and the player ids from
 * the registry, for posting stats and generic form requests, and for producing an MD5 hex digest.
 * ThrowStats gets UID and PID through GetPlayerRegistryData, places them in a form with the
 * caller's labels, and posts it to the stats URL chosen by ConfigurationTools, ignoring any
 * failure. GetPlayerZID and GetPlayerRegistryData both open the CurrentUser hive with the X64 view
 * at the app key path from ConfigurationTools. encryptText can append the player PID from
 * GetPlayerZID and a key constant before hashing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Windows;
using System.Text;

using Microsoft.Win32;
using System.Collections.Specialized;
using System.Security.Cryptography;
using RESTfulAction;
using Newtonsoft.Json;
using System.Security.Authentication;
using Farm2TaskbarNotifier.Configuration;

namespace Farm2TaskbarNotifier.Tools
{
    class Tools
    {
        public const SslProtocols _Tls12 = SslProtocols.Tls12;
        public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;

        public static void LogMessage(string message)
        {
            Console.WriteLine(message);
        }

        public static void LogMessage(Exception e)
        {
            Console.WriteLine(e.ToString());
        }

        public static void LogMessage(int value)
        {
            Console.WriteLine(value);
        }

        public static void ShowError(string errMessage)
        {
            // Writes to standard error, while the other helpers write to standard output.
            Console.Error.WriteLine(errMessage);
        }

        public static void LogException(string exceptionMessage)
        {
            Console.WriteLine(exceptionMessage);
        }

        public static void LogException(Exception e)
        {
            Console.WriteLine(e.ToString());
        }

        public static string GetLoggedOnUser()
        {
            string logonuserkey = ConfigurationTools.GetLogonUserKey();

            string user = "";
            // Opened read-only under HKLM; null when the key is absent.
            RegistryKey HKLM = Registry.LocalMachine.OpenSubKey(logonuserkey);
            
            if(HKLM != null)
            {
                // A missing value and an empty string both lead to the empty-string return below,
                // so callers never receive null.
                user = (string)HKLM.GetValue("LastLoggedOnUser");
                HKLM.Close();
                if (user != null && user.Length > 0)
                {
                    return user;
                }
            }

            return "";
        }

        public static string GetPlayerZID()
        {
            string airKeyPath = ConfigurationTools.GetAirAppRedgKeyPath();

            string zid = null;
           
            // Opens the CurrentUser hive with the X64 view type from RegistryExtensions, then
            // opens the app key read-only.
            RegistryKey farmKey = RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryExtensions.RegistryHiveType.X64)
               .OpenSubKey(airKeyPath);
            
            if (farmKey != null)
            {
                zid = (string)farmKey.GetValue("PID");
                farmKey.Close();
                // A missing or empty PID makes this method return null rather than an empty
                // string.
                if (zid != null && zid.Length > 0)
                {
                    return zid;
                }
            }

            return null;
        }

        public static List<string> GetPlayerRegistryData()
        {
            string airKeyPath = ConfigurationTools.GetAirAppRedgKeyPath();

            List<string> output = new List<string>();

            string uid = null;
            string zid = null;
            RegistryKey farmKey = RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryExtensions.RegistryHiveType.X64)
                                   .OpenSubKey(airKeyPath);

            if (farmKey != null)
            {
                uid = (string)farmKey.GetValue("UID");
                zid = (string)farmKey.GetValue("PID");
                farmKey.Close();

                // The list is filled only when UID exists. Index 0 holds UID and index 1 holds
                // PID, or "" when PID is missing, so callers can read both indexes without
                // checking the count. For example, UID "u" with no PID gives ["u", ""].
                if (uid != null)
                {
                    output.Add(uid);
                    output.Add(zid == null ? "" : zid);
                }
            }

            // Returns null rather than an empty list when there is no key or no UID.
            return output.Count == 0 ? null : output;
        }

        public static int SecondsSinceEpoch()
        {
            // The int cast drops fractional seconds.
            return ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds);
        }

        public static void ThrowStats(string action, string kingdom, string phylum, string zclass = null, string family = null, int value = 0)
        {
            //Required parameter cannot be null
            if (action == null || action.Length == 0)
            {
                // With no action, nothing is sent and the registry is never read.
                return;
            }

            List<string> registryData = GetPlayerRegistryData();

            // Null labels become empty strings. family is left as given and may be null in the
            // form.
            kingdom = kingdom == null ? "" : kingdom;
            phylum = phylum == null ? "" : phylum;
            zclass = zclass == null ? "" : zclass;

            //If there is no UID, let the server log it as unknown - we never should be in this scenario though
            string UID = registryData == null ? "" : registryData[0];

            //If there is no ZID, the user has never logged in yet, is data is pushed during the login process as well but ZID will be empty in it
            string ZID = registryData == null ? "" : registryData[1];

            NameValueCollection myNameValueCollection = new NameValueCollection();

            myNameValueCollection.Add("SRC", "notification");
            myNameValueCollection.Add("UID", UID);
            myNameValueCollection.Add("PID", ZID);
           
            myNameValueCollection.Add("kingdom", kingdom);
            myNameValueCollection.Add("phylum", phylum);
            myNameValueCollection.Add("zclass", zclass);
            myNameValueCollection.Add("family", family);
            myNameValueCollection.Add("value", value.ToString());

            try
            {
                // Uses a new WebClient for each call. UploadValues sends the form URL-encoded as a
                // POST and blocks until the response arrives.
                using (var client = new WebClient())
                { 
                    // Resolved on every call, so the HTTP/HTTPS choice reflects the current
                    // registry value.
                    string endpointprefixURL = ConfigurationTools.GetStatsEndpointURL();
                    client.UploadValues(endpointprefixURL, myNameValueCollection);
                }
            }
            catch (Exception)
            {
                //Let the throw to be silent, at least for now
            }
        }

        public static string MakeHTTPRequest(string path)
        {
            try
            {
                using (var client = new WebClient())
                {
                    NameValueCollection myNameValueCollection = new NameValueCollection();
                    
                    // Posts an empty form, so the request is a POST with no fields.
                    var response = client.UploadValues(path, myNameValueCollection);
                    // Decodes the response bytes with the system default encoding.
                    return System.Text.Encoding.Default.GetString(response);
                }
            }
            catch (Exception e)
            {
                LogMessage("Exception encountered when requesting url: " + path);
                // Rethrown after logging, so callers must handle the failure themselves.
                throw e;
            }
        }

        /// <summary>
        /// Returns the MD5 digest of the input as 32 lowercase hex characters. The input is encoded
        /// as ASCII, so any non-ASCII character is hashed as '?'.
        /// </summary>
        public static string encryptText(string input, bool encryptWithUserZidAndKey)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // GetPlayerZID may return null, and string concatenation treats null as empty, so
                // in that case only the key constant is appended.
                if (encryptWithUserZidAndKey)
                    input += Tools.GetPlayerZID() + NotifConfigurationConstants.NOTIF_REWARD_SYMMETRIC_KEY;

                // Convert the input string to a byte array and compute the hash. 
                byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(input));

                // Create a new Stringbuilder to collect the bytes and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data  and format each one as a hexadecimal string. 
                for (int i = 0; i < data.Length; i++)
                {
                    // The "x2" format gives two lowercase digits per byte and keeps leading zeros,
                    // so 0x0A becomes "0a".
                    sBuilder.Append(data[i].ToString("x2"));
                }

                // Return the hexadecimal string. 
                return sBuilder.ToString();
            }
        }
    }
}

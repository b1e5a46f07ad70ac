/*
 * Wraps File and Directory calls for the storage JSON file and text logs. In "JSON" mode,
 * CreateResourceFile seeds the same seen_uids and last_seen_at keys that NotificationData expects.
 * SaveStorageObject and AppendStringToFile create a missing file before writing.
 * CreateResourceFile and AppendStringToFile catch and log their failures; the other methods let IO
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;
using Farm2TaskbarNotifier.Tools;
using Newtonsoft.Json.Linq;

namespace Farm2TaskbarNotifier
{
    class StorageService
	{
        public StorageService()
		{
		}

		public static void CreateDirectory(String dirPath)
		{
			Directory.CreateDirectory(dirPath);
		}

        public static Boolean ResourceExists(String resourcePath)
        {
            return (File.Exists(resourcePath));
        }

		/// <summary>
		/// A missing file is a no-op; errors from File.Delete, such as a locked file, propagate to
		/// the caller.
		/// </summary>
		public static void DeleteResource(String resourcePath)
		{
			if (ResourceExists (resourcePath)) 
			{
				File.Delete (resourcePath);
			}
		}

        /// <summary>
        /// Creates parent directories, and File.Create truncates an existing file. A null or
        /// unrecognised mode leaves the file empty. Failures show an error and are logged rather
        /// than thrown.
        /// </summary>
        public static void CreateResourceFile(String resourcePath, String mode = null)
        {
            try
            {
                FileInfo file = new FileInfo(resourcePath);
                file.Directory.Create();
                FileStream fileStream = File.Create(resourcePath);
				Byte[] initialWrite;

                if (mode != null)
                    switch (mode)
                {
                    case "JSON":
						// Single-quoted names are accepted by Json.NET when parsing; GetBytes
						// writes no byte-order mark even though the encoding enables one.
						initialWrite = new UTF8Encoding(true).GetBytes("{'seen_uids':{},'last_seen_at' :{}}");
						fileStream.Write(initialWrite, 0, initialWrite.Length);
                        break;

                    case "TEXT":
						initialWrite = new UTF8Encoding(true).GetBytes("");
						fileStream.Write(initialWrite, 0, initialWrite.Length);
                        break;
                }

                fileStream.Close();
            }
            catch (Exception exception)
            {
                Tools.Tools.ShowError("An error occured when trying to create the resourceFile: "+resourcePath);
                Tools.Tools.LogException (exception);
            }
        }

		/// <summary>
		/// A missing file is logged and read as the empty string.
		/// </summary>
		public static String ReadTextResourceFile(String resourcePath)
		{
			if (ResourceExists (resourcePath)) 
			{
				return File.ReadAllText (resourcePath);
			}

			Tools.Tools.LogException ("Resource file was not found.");
			return "";
		}

		public static void SaveStorageObject(JObject objectToSave, String resourcePath)
		{
			if (objectToSave == null) 
			{
				Tools.Tools.LogException ("Unable to store object to file. Object to write seems to be null.");
				return;
			}

			if (resourcePath == null) 
			{
				Tools.Tools.LogException ("Unable to store object to file. the resource path was null.");
				return;
			}

			if (!ResourceExists (resourcePath))
			{
				CreateResourceFile (resourcePath, "JSON");
			}

			// Overwrites the whole file with the object's indented JSON text.
			File.WriteAllText (resourcePath, objectToSave.ToString());
			return;
		}

		public static void AppendStringToFile(String message, String resourcePath)
		{
            if (message == null || resourcePath == null)
            {
                Tools.Tools.LogException("AppendStringToFile: Message or resourcepath is invalid");
                return;
            }
            
            try
			{
				if (!ResourceExists (resourcePath))
				{
					CreateResourceFile (resourcePath, "TEXT");
				}

				// Each message is followed by a separator line so that entries stay apart in the
				// file.
				File.AppendAllText(resourcePath, message + "\n------\n");
			}
			catch(Exception exception)
			{
				Tools.Tools.LogMessage ("Unable to dump logs");
				Tools.Tools.LogException (exception);
			}
		}
            
	}
}

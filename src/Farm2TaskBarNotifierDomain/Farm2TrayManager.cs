/*
 * Runs the tray window that owns the notification popup and the notification service, and keeps
 * the state of the campaign currently shown. On startup it checks registry flags and may shut
 * down. Otherwise it loads the JSON storage file from the temp folder, starts Farm2NotifService
 * and shows a one-time greeting. PrepareNotification parses a server response and lets
 * FilterValidNotificationToShow pick the highest-priority campaign that is unseen or past its
 * cooldown. It copies that campaign's fields into private state, which Farm2Notifier reads back on
 * click. Either directly or after an icon download completes, the popup is shown and the campaign
 * is marked seen, and the storage file is rewritten.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Farm2TaskbarNotifier;
using Farm2TaskbarNotifier.Tools;
using Farm2TaskbarNotifier.Configuration;
using Farm2TaskbarNotifier.Services;
using System.Windows.Media.Imaging;
using System.Net;
using System.IO;
using System.Windows.Input;
using WPFTaskbarNotifier;

namespace Farm2TaskBarNotifierDomain
{
    /// <summary>
	/// Interaction logic for Farm2TrayManager.xaml
	/// </summary>
	public partial class Farm2TrayManager : Window
	{
        // system flags
        public String IconName = "";
        public String SYSTEM_TEMP_PATH = Path.GetTempPath();
        public ImageSource DEF_ICON_PATH;
        public String FARM2_TEMP_DIR = @"\Farm2\";
        public String NOTIF_ICON_LOCAL_CREATION_DIR = "";
        public String NOTIF_ICON_LOCAL_FULL_PATH = "";
        public String NOTIF_STORAGE_DATA_FILE_NAME = "farm2NotifBasicStorage.json";
		public String NOTIF_STORAGE_LOG_FILE_NAME = "farm2PollLogs.txt";
		/// <summary>
		/// Set only when the storage file parses. While it is null, the GetData calls inside
		/// FilterValidNotificationToShow throw, and its catch turns that into no notification.
		/// </summary>
		public NotificationData NOTIF_STORAGE_OBJ;
        /// <summary>
        /// Uid of the campaign last chosen by PrepareNotification; read by MarkNotificationSeen and
        /// by Farm2Notifier's click handler.
        /// </summary>
        private String FLUSH_NOTIF_ID = "";
        private String REDIRECT_PLAYER_TO = "";
        private Boolean IS_LAST_PLAYED_ZDC = false;
        private String PLAYER_REWARD = "";
        private Int32 RATE_LIMIT_EOS_VARIANT = 0;
        private Boolean PERSISTANCE_STATUS = false;
        /// <summary>
        /// Reset to true at the start of each PrepareNotification; both show paths check it before
        /// showing and marking seen.
        /// </summary>
        private Boolean allSet = true;
        private Int32 REWARD_EOS_VARIANT = 0;
        public String LogonUserContext = "";
        // notif_service
        private Farm2Notifier taskbarNotifier = null;
        private Farm2NotifService farm2NotifService = null;
        /// <summary>
        /// Seconds a non-persistent popup stays up before the timer hides it.
        /// </summary>
        private double intervalTime = 15;
        /// <summary>
        /// Set only by NotifyIconExit_Click; until then OnClosing turns a close into a hide.
        /// </summary>
        private Boolean reallyCloseWindow = false;

        /// <summary>
        /// Order matters here. The notifier exists before DEF_ICON_PATH reads its XAML icon, which
        /// is captured before any download can replace it, so defaultNotifiBehaviour can restore
        /// it. Storage is loaded before the notification service is created and started.
        /// </summary>
        public Farm2TrayManager()
        {
            RegistryTools.SetFarm2NotifRegistry();
            if (!RegistryTools.NotifPermissionEnabled() || !RegistryTools.NotifExperimentEnabled())
            {
                // Runs the exit path while the service and notifier are still null, so only the
                // window close and Environment.Exit do work.
                PerformGracefulShutdown();
                return;
            }

            LogonUserContext = Tools.GetLoggedOnUser();
            this.taskbarNotifier = new Farm2Notifier(this);
            InitializeComponent();
            PrepareAndLoadStorageResources();
			this.NotificationService = new Farm2NotifService(this);
			NotificationService.Start();
            DEF_ICON_PATH = taskbarNotifier.notifIconContainer.Source;
            handleFirstTimeInit();
        }


        public Farm2Notifier TaskbarNotifier
        {
            get { return taskbarNotifier; }
        }

        public Farm2NotifService NotificationService
        {
            get { return farm2NotifService; }
            set { farm2NotifService = value; }
        }

        /// <summary>
        /// Without the exit flag, the close is cancelled and the window is hidden later at
        /// Background priority, so the app keeps running in the tray. With the flag set, the tray
        /// icon is hidden and the popup is closed.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            if (!reallyCloseWindow)
            {
                args.Cancel = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new System.Windows.Threading.DispatcherOperationCallback(delegate
                    {
                        this.Hide();
                        return null;
                    }), null);
            }
            else
            {
                if (NotifyIcon != null)
                {
                    NotifyIcon.Visibility = System.Windows.Visibility.Hidden;
                }

                if (taskbarNotifier != null)
                {
                    taskbarNotifier.Close();
                }
            }
        }

        public void PrepareNotification(String resp)
        {
            // An empty response becomes "{}", which has no Success field, so the filter returns
            // null and nothing is shown; text that is not JSON makes JObject.Parse throw out of
            // this method.
            String preparedResp = (resp == null || resp.Length == 0) ? "{}" : resp;
			allSet = true;
	        JObject serverResponse = JObject.Parse(preparedResp);

            JObject responseObj = this.FilterValidNotificationToShow(serverResponse);

            String serverCdnUrl = this.jsonObjExists(serverResponse, "Cdn_url") ? (String)serverResponse["Cdn_url"] : "";

            if (responseObj != null)
            {
                Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT, "send_success", (String)responseObj["Uid"]);
                FLUSH_NOTIF_ID = (String)responseObj["Uid"];
                taskbarNotifier.SetTitle((String)responseObj["Title"]);
                taskbarNotifier.SetSubtitleMessage((String)responseObj["Subtitle"]);
                
                // The ZDC flag is only ever set, never reset, so once a campaign turns it on, later
                // campaigns in the same session inherit it; persistence follows each campaign.
                if (responseObj["IsZdcPlayer"]!= null && (Boolean)responseObj["IsZdcPlayer"])
                {
                    IS_LAST_PLAYED_ZDC = true;
                }

                // A missing Persist counts as false, which starts the auto-hide timer below.
                PERSISTANCE_STATUS = responseObj["Persist"] != null && (Boolean)responseObj["Persist"];

                // These optional fields keep their previous values when absent. Example: campaign
                // A sets Reward "x" and campaign B has no Reward, so clicking B still sends "x".
                if (responseObj["RateLimitEosVariant"] != null)
                {
                    RATE_LIMIT_EOS_VARIANT = (int)responseObj["RateLimitEosVariant"];
                }

                // An empty RedirectTo is treated like a missing one and keeps the previous
                // platform.
                if (responseObj["RedirectTo"] != null && (String)responseObj["RedirectTo"] != "")
                {
                    REDIRECT_PLAYER_TO = (String)responseObj["RedirectTo"];
                }

                if (responseObj["RewardEosVariant"] != null)
                {
                    REWARD_EOS_VARIANT = (int)responseObj["RewardEosVariant"];
                }

                if (responseObj["Reward"] != null)
                {
                    PLAYER_REWARD = (String)responseObj["Reward"];
                }

                if (!PERSISTANCE_STATUS)
                {
                    taskbarNotifier.DispatcherNotifShownTimer(intervalTime);
                }

                // A missing IconOverride or IconURL keeps the default icon.
                if (responseObj["IconOverride"] != null && (Boolean)responseObj["IconOverride"] && ((String)responseObj["IconURL"] ?? "").Length > 0)
				{
					// Built from the CDN URL plus IconURL; GetFilename keeps only the last path
					// segment.
					IconName = GetFilename(serverCdnUrl + "/" + (String)responseObj["IconURL"]);
                    // The local file name is the bare CDN file name, e.g. "a/b/icon.png" gives
                    // "%TEMP%\Farm2\icon.png".
					NOTIF_ICON_LOCAL_CREATION_DIR = SYSTEM_TEMP_PATH + FARM2_TEMP_DIR; //set
					NOTIF_ICON_LOCAL_FULL_PATH = NOTIF_ICON_LOCAL_CREATION_DIR + IconName; //set
					// Deleting any earlier file with the same name makes sure the download writes
					// a fresh file.
					StorageService.CreateDirectory(NOTIF_ICON_LOCAL_CREATION_DIR);
					StorageService.DeleteResource(NOTIF_ICON_LOCAL_FULL_PATH);
                    
                    // download and show as soon as ready
                    using (NoKeepAlivesWebClient wc = new NoKeepAlivesWebClient())
					{
						wc.DownloadProgressChanged += wc_DownloadProgressChanged;
						wc.DownloadFileCompleted += wc_DownloadFileCompleted;
						wc.DownloadFileAsync (new Uri(serverCdnUrl + "/" + (String)responseObj["IconURL"]), NOTIF_ICON_LOCAL_FULL_PATH);
					}
				}
                else
                {
                    defaultNotifiBehaviour();
                }
            }
		}

		/// <summary>
		/// Resets the icon to the XAML default, so an icon from an earlier campaign does not carry
		/// over. The campaign is marked seen and saved before Notify runs.
		/// </summary>
		public void defaultNotifiBehaviour() 
		{
			taskbarNotifier.notifIconContainer.Source = DEF_ICON_PATH;
            if (allSet)
            {
                taskbarNotifier.Show();
				MarkNotificationSeen (FLUSH_NOTIF_ID);
                taskbarNotifier.Notify();
            }
		}

        /// <summary>
        /// The registry flag is set before Notify, so the greeting appears on one start only.
        /// </summary>
        public void handleFirstTimeInit()
        {
            Boolean isComplete = RegistryTools.FirstTimeMessageDone();

            if (!isComplete)
            {
                taskbarNotifier.Show();
                taskbarNotifier.SetTitle(NotifConfigurationConstants.FIRST_GREET_TITLE);
                taskbarNotifier.SetSubtitleMessage(NotifConfigurationConstants.FIRST_GREET_SUBTITLE);
                RegistryTools.SetFirstTimeDoneComplete();
                taskbarNotifier.Notify();
            }
        }

		public String GetLastSeenNotifID()
		{
			return FLUSH_NOTIF_ID;
		}

		public Boolean GetPersistanceStatus()
		{
			return PERSISTANCE_STATUS;
		}

        public String GetPlayerRedirectPlatform()
        {
            return REDIRECT_PLAYER_TO;
        }

        public Boolean IsLastPlayedZDC()
        {
            return IS_LAST_PLAYED_ZDC;
        }

        public Int32 GetRateLimitEosVariant()
        {
            return RATE_LIMIT_EOS_VARIANT;
        }


        public Int32 GetRewardEosVariant()
        {
            return REWARD_EOS_VARIANT;
        }

        public String getPlayerReward()
        {
            return PLAYER_REWARD;
        }

		void wc_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			Tools.LogMessage (e.ProgressPercentage.ToString());
		}

		/// <summary>
		/// A cancelled download shows an error and neither shows the popup nor marks the campaign
		/// seen. A failed download falls back to the default icon and still shows the popup. On
		/// success the local file is decoded at 36 pixels wide to match the container.
		/// </summary>
		void wc_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if (e.Cancelled)  
			{  
				Tools.ShowError("The download has been cancelled");  
				return;  
			}  
          
			if (e.Error != null) 
			{  
				Tools.ShowError ("An error ocurred while trying to download file");  
				defaultNotifiBehaviour ();
				return;  
			}  
			Tools.LogMessage ("File succesfully downloaded");
            taskbarNotifier.notifIconContainer.Width = 36;
			BitmapImage bitmp = CreateBitmapImage (NOTIF_ICON_LOCAL_FULL_PATH, 36);
			taskbarNotifier.notifIconContainer.Source = bitmp;
            if (allSet)
            {
                taskbarNotifier.Show();
				MarkNotificationSeen (FLUSH_NOTIF_ID);
                taskbarNotifier.Notify();
            }
		}
			
		/// <summary>
		/// True whenever the key is present, including an explicit JSON null, because Json.NET
		/// returns a null-typed token rather than a C# null.
		/// </summary>
		public Boolean jsonObjExists(JObject obj, String feild)
		{
			if (obj == null || feild == null || obj[feild] == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// OnLoad reads the whole file at EndInit, and IgnoreImageCache skips any cached copy, so
		/// an icon re-downloaded to the same path shows its new content. Freeze makes the bitmap
		/// read-only and usable across threads.
		/// </summary>
		public BitmapImage CreateBitmapImage(string url, int defWidth)
		{ 
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource = new Uri(url); 
			bi.CacheOption = BitmapCacheOption.OnLoad;
			bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
			bi.DecodePixelWidth = defWidth;
			bi.EndInit();
			bi.Freeze();
			return bi;
		}

		/// <summary>
		/// Uses the URI's LocalPath, so a query string is not part of the file name; a relative or
		/// malformed link makes the Uri constructor throw.
		/// </summary>
		private String GetFilename(String hreflink)
		{
			Uri myUri = new Uri(hreflink);
			return Path.GetFileName(myUri.LocalPath);
		}

        private void NotifyIcon_DoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void NotifyIconAbout_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(NotifConfigurationConstants.INFO_BOX_MESSAGE_BODY, NotifConfigurationConstants.INFO_BOX_MESSAGE_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Stops the service, then sets the exit flag so that this.Close passes OnClosing, closes
        /// the popup and the window, and ends the process.
        /// </summary>
        private void NotifyIconExit_Click(object sender, RoutedEventArgs e)
        {
            if (NotificationService != null)
			{
				NotificationService.Stop();
				NotificationService = null;
			}

			// this flag will allow the window to close
			reallyCloseWindow=true;

			if (taskbarNotifier != null) 
			{
				taskbarNotifier.Close ();
			}

			this.Close();

			// finally force the Environment to exit just in case stuck behind the scenes
			Environment.Exit(0);
        }

        /// <summary>
        /// performs a graceful shutdown and executes the exit logic
        /// </summary>
        private void PerformGracefulShutdown()
        {
            NotifyIconExit_Click(null, null);
        }

		/// <summary>
		/// Ensures the storage file exists, seeded with empty seen_uids and last_seen_at objects,
		/// and then parses it. If the JSON is corrupt, the file is deleted and the load is retried
		/// once, with recurseStep 0 only. The retry recreates the seeded file; a second failure
		/// just deletes the file again.
		/// </summary>
		public void PrepareAndLoadStorageResources(Int32 recurseStep = 0)
		{
            // stage or move on next step
            String resourcePath = SYSTEM_TEMP_PATH + FARM2_TEMP_DIR + NOTIF_STORAGE_DATA_FILE_NAME;

            // create if not exist
            if (!StorageService.ResourceExists(resourcePath))
            {
                StorageService.CreateResourceFile(resourcePath, "JSON");
            }

            // Exceptions other than a JSON parse error are logged and leave NOTIF_STORAGE_OBJ
            // unchanged.
            try
            {
                var textData = StorageService.ReadTextResourceFile(resourcePath);
                // see if file format is valid
                JObject dataFile = JObject.Parse(textData);

                // save to object
                NOTIF_STORAGE_OBJ = new NotificationData(dataFile);
            }
            catch (JsonReaderException jsonExceptionInstance)
            {
                // check if file is corrupted
				try
                {
                    StorageService.DeleteResource(resourcePath);
                    if (recurseStep == 0)
                    {
                        PrepareAndLoadStorageResources(recurseStep + 1);
                    }

                }
                catch
                {
					Tools.LogMessage(jsonExceptionInstance);
                    Tools.LogMessage ("NOTIF_STORAGE_OBJ seems to be corrupt and locked. Unable to delete and recreate. Wait for program restart.");
                }
            }
            catch (Exception e)
            {
                Tools.LogMessage(e);
            }
        }

        /// <summary>
        /// If either argument is null, both are replaced by the in-memory storage object and its
        /// default path. Example: passing only an object still writes NOTIF_STORAGE_OBJ.Data to the
        /// default file.
        /// </summary>
        public void SaveStorageObject(JObject objectToSave = null, String resourcePath = null)
        {
            if (objectToSave == null || resourcePath == null)
            {
                objectToSave = NOTIF_STORAGE_OBJ.Data;
                resourcePath = SYSTEM_TEMP_PATH + FARM2_TEMP_DIR + NOTIF_STORAGE_DATA_FILE_NAME;
            }

            StorageService.SaveStorageObject(objectToSave, resourcePath);
        }

        /// <summary>
        /// Ids starting with "P_" get a Unix-seconds timestamp, so they come back after their
        /// cooldown. All other ids go into seen_uids and are never chosen again. The whole storage
        /// object is then written to disk.
        /// </summary>
        private void MarkNotificationSeen(String notifId)
        {
            if (!String.IsNullOrEmpty(notifId))
            {
                // determine the type
                if (!notifId.StartsWith("P_"))
                {
                    // standard type / campaign campaign
                    NOTIF_STORAGE_OBJ.Data[NotificationData.SEEN_UID][notifId] = notifId;
                }
                else
                {
                    // platform campaign
                    // Stored as Int32 seconds; FilterValidNotificationToShow reads it back with
                    // the same cast for the cooldown comparison.
                    NOTIF_STORAGE_OBJ.Data[NotificationData.LAST_SEEN_AT][notifId] = (Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                }

                // store the story
                SaveStorageObject();

                // log when campaigns blink
                Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT, "campaign_view", notifId);
            }
        }

        //filter the responses obtained from remote server
        public JObject FilterValidNotificationToShow(JObject payload)
        {
            // A response without Success true, or without a non-empty Response array, yields no
            // notification.
            if (payload == null) return null;
            if (!jsonObjExists(payload, "Success") || !(bool)payload["Success"]) return null;
            if (!jsonObjExists(payload, "Response") || payload["Response"].Type != JTokenType.Array) return null;
            if (((JArray)payload["Response"]).Count() == 0) return null;

            try
            {
                // Orders by Priority, highest first; equal priorities keep server order because
                // OrderByDescending is stable. An entry without a Priority makes the cast throw,
                // and the catch then drops the whole response.
                JArray orderedResponseList = new JArray(((JArray)payload["Response"]).OrderByDescending((JToken obj) => (Int32)obj["Priority"]));
                JObject seenUids = (JObject)NOTIF_STORAGE_OBJ.GetData(NotificationData.SEEN_UID);
                JObject lastSeenAt = (JObject)NOTIF_STORAGE_OBJ.GetData(NotificationData.LAST_SEEN_AT);
                Int32 index = -1;
                Int32 i = 0;

                Int32 epochStamp = (Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

                foreach (var element in orderedResponseList.Children())
                {
                    var properties = element.Children<JProperty>();
                    // A missing Uid or Cooldown makes .Value throw on the null property, which the
                    // catch turns into null.
                    var element_uid = properties.FirstOrDefault(x => x.Name == "Uid").Value;
                    var element_cooldown = properties.FirstOrDefault(x => x.Name == "Cooldown").Value;

                    // The first unseen entry without a timestamp is chosen. An entry with a
                    // timestamp is chosen only when more than Cooldown hours have passed. Example:
                    // with Cooldown 24 and a last view 90000 seconds ago, 90000 > 86400, so it is
                    // chosen; at 80000 seconds it is skipped.
                    if (!seenUids.ContainsKey(element_uid.ToString()) && !lastSeenAt.ContainsKey(element_uid.ToString()))
                    {
                        index = i;
                        break;
                    }
                    else if (!seenUids.ContainsKey(element_uid.ToString()) && lastSeenAt.ContainsKey(element_uid.ToString()))
                    {
                        if (epochStamp - (Int32)lastSeenAt[element_uid.ToString()] > (Int32)element_cooldown * 3600)
                        {
                            index = i;
                            break;
                        }
                    }
                    i++;
                }

                // Returns the entry from the sorted copy; null when every entry was in seen_uids
                // or still cooling down.
                return (index != -1) ? (JObject)orderedResponseList[index] : null;
            }
            catch
            {
                return null;
            }
        }

    }
}

/*
 * Shows the popup for one notification and turns a click on it into a browser launch.
 * Farm2TrayManager fills the popup through SetTitle and SetSubtitleMessage, shows it, and may
 * start the auto-hide timer through DispatcherNotifShownTimer. On a click, OnUIClicked reads the
 * last notification id, the redirect platform and the reward back from that same tray manager. It
 * builds a click-tracking URL from them and opens it with Process.Start. NotificationData wraps
 * the persisted JObject and creates its two known keys when they are first asked for; NotifyObject
 * is a title and message pair held in NotifyContent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using Farm2TaskbarNotifier;
using Farm2TaskbarNotifier.Tools;
using Farm2TaskbarNotifier.Configuration;
using Newtonsoft.Json.Linq;
using WPFTaskbarNotifier;
using System.Windows.Threading;
using System.Diagnostics;

namespace Farm2TaskBarNotifierDomain
{
    /// <summary>
    /// Holds the storage JObject by reference, so changes made through Data or through GetData's
    /// returned tokens change the same object that is later written to disk.
    /// </summary>
    public class NotificationData
    {
        public const String SEEN_UID = "seen_uids";
        public const String LAST_SEEN_AT = "last_seen_at";

        private JObject notifObject;

        public NotificationData(JObject someObject)
        {
            notifObject = someObject;
        }

        public JObject Data
        {
            get { return this.notifObject; }
            set { notifObject = value; }
        }

        /// <summary>
        /// A null field is turned into the empty string, which is neither of the two known keys, so
        /// it throws unless the JObject already holds that key. Example: on {} GetData("seen_uids")
        /// adds "seen_uids":{} and returns that new object.
        /// </summary>
        public JToken GetData(String feild)
        {
            feild = (feild == null) ? "" : feild;

            if (!Data.ContainsKey(feild))
            {
                switch (feild)
                {
                    case NotificationData.SEEN_UID:
                        // An empty object is created so callers can cast the result to JObject and
                        // index it without a null check; the key exists only in memory until the
                        // owner saves Data.
                        Data[NotificationData.SEEN_UID] = new JObject();
                        break;

                    case NotificationData.LAST_SEEN_AT:
                        Data[NotificationData.LAST_SEEN_AT] = new JObject();
                        break;

                    default:
                        throw new Exception("Unknown feild queried from the data");
                }
            }

            return Data[feild];
        }

    }

    public class NotifyObject
    {
        private string title;
        private string message;

        public NotifyObject(string title, string message)
        {
            this.title = title;
            this.message = message;
        }

        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
    }

    /// <summary>
	/// Interaction logic for Farm2Notifier.xaml
	/// </summary>
	public partial class Farm2Notifier : TaskbarNotifier
	{
        // reference to the trayManager
        Farm2TrayManager trayManagerInstance = null;
        // dispatcher timer variable
        DispatcherTimer notifShowTimer = null;
        /// <summary>
        /// Created on first read of NotifyContent, so the property never returns null.
        /// </summary>
        private ObservableCollection<NotifyObject> notifyContent;

        /// <summary>
        /// The tray manager reference is kept for OnUIClicked, which reads the campaign state from
        /// it; MouseUp on the whole popup is routed to that handler.
        /// </summary>
        public Farm2Notifier(Farm2TrayManager trayManager)
        {
            trayManagerInstance = trayManager;
            InitializeComponent();

            this.MouseUp += this.OnUIClicked;
        }

		/// <summary>
		/// A new timer is made on every call; the old one is stopped first, so its Tick cannot
		/// hide a later popup early.
		/// </summary>
		public void DispatcherNotifShownTimer(double intervalTime)
		{
			if (notifShowTimer != null)
			{
				notifShowTimer.Stop ();
			}
			notifShowTimer = new DispatcherTimer ();
			notifShowTimer.Interval = TimeSpan.FromSeconds(intervalTime);
			notifShowTimer.Tick += stopNotificationTray;
			notifShowTimer.Start ();
		}

		/// <summary>
		/// Tick handler for the auto-hide timer; stopping the timer first keeps it from ticking
		/// again on an already hidden popup.
		/// </summary>
		public void stopNotificationTray (object sender, EventArgs e)
		{
			if (notifShowTimer != null) 
			{
				notifShowTimer.Stop ();
				this.ForceHidden ();
			}
		}

        public ObservableCollection<NotifyObject> NotifyContent
        {
            get
            {
                if (this.notifyContent == null)
                {
                    // Assigns through the setter so the field and the property stay one value.
                    this.NotifyContent = new ObservableCollection<NotifyObject>();
                }
                return this.notifyContent;
            }
            set
            {
                this.notifyContent = value;
            }
        }

        private void Item_Click(object sender, EventArgs e)
        {
            var link = sender as Hyperlink;
            if (link == null) return;

            var item = link.Tag as NotifyObject;
        }

        private void HideButton_Click(object sender, EventArgs e)
        {
			this.ForceHidden();
		}

        /// <summary>
        /// Builds the URL as platform prefix + escaped notification id + reward parameters, then
        /// opens it and hides the popup.
        /// </summary>
        protected override void OnUIClicked(object sender, EventArgs e)
        {
			// Any failure while building or opening the link is logged, and the popup then
			// stays visible.
			try 
			{
				if (trayManagerInstance != null) 
				{
                    // This is the Uid of the last campaign chosen by the tray manager; before any
                    // campaign it is the empty string.
                    String notifID = trayManagerInstance.GetLastSeenNotifID();
                    Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT, "notif_click", notifID.ToString());
					String typeOfPlatformToSend = trayManagerInstance.GetPlayerRedirectPlatform();
                    String baseString;
                    String platformBaseString;

                    // Only "zdc", or "lastPlayedPlatform" while IsLastPlayedZDC is true, picks the
                    // ZDC tracking URL. Example: "lastPlayedPlatform" with the flag false, "fb",
                    // or the empty default all get the standard prefix.
                    switch (typeOfPlatformToSend)
                    {
                        case "lastPlayedPlatform":
                            if (trayManagerInstance.IsLastPlayedZDC())
                            {
                                platformBaseString = ConfigurationTools.GetZDCClickTrackingURL();
                                break;
                            }
                            platformBaseString = ConfigurationTools.GetClickTrackingURLPrefix();
                        break;
                        case "fb":
                            platformBaseString = ConfigurationTools.GetClickTrackingURLPrefix();
                        break;
                        case "zdc":
                            platformBaseString = ConfigurationTools.GetZDCClickTrackingURL();
                        break;
                        default:
                            platformBaseString = ConfigurationTools.GetClickTrackingURLPrefix();
                        break;
                    }
                    
                    // Escaping keeps characters such as & or spaces in the id from splitting the
                    // query. The reward part starts with "&", so it reads as extra query
                    // parameters after the prefix and id.
                    baseString = platformBaseString + Uri.EscapeDataString(notifID);
					String playerReward = trayManagerInstance.getPlayerReward();
					
					Process.Start (baseString + getRewardParameters(playerReward));	
					// Reached only when Process.Start did not throw; otherwise the catch logs the
					// exception and the popup stays up.
					this.ForceHidden ();
				}
			}
			catch (Exception ex)
			{
				Tools.LogException(ex);
			}
        }

		/// <summary>
		/// Font size follows the character count: null or 0–14 characters is small, 15–21 is
		/// medium, and 22 or more is large. Example: a 20-character title gets the medium size.
		/// </summary>
		public void SetTitle(String msg)
		{
			NotifSupertitleTf.Text = msg;

			if (msg == null || msg.Length < 15)
			{
				NotifSupertitleTf.FontSize = NotifConfigurationConstants.NOTIF_TITLE_SIZE_SMALLTEXT;
			}
			else if (msg.Length < 22)
			{
				NotifSupertitleTf.FontSize = NotifConfigurationConstants.NOTIF_TITLE_SIZE_MEDIUMTEXT;
			}
			else
			{
				NotifSupertitleTf.FontSize = NotifConfigurationConstants.NOTIF_TITLE_SIZE_LARGETEXT;
			}
		}

		public void SetSubtitleMessage(String msg)
		{
			MessageBox.Text = msg;
		}

		/// <summary>
		/// An empty or null reward adds nothing to the URL. Example: "gold" gives
		/// "&amp;notif_reward=gold&amp;notif_reward_hash=" followed by the escaped value from
		/// Tools.encryptText; a null result from encryptText becomes an empty hash value.
		/// </summary>
		public String getRewardParameters(String rewardName)
		{
			if (rewardName == null || rewardName == "") 
			{
				return "";
			}

			String hashedReward;
			hashedReward = Tools.encryptText (rewardName, true);

			return ("&notif_reward="+Uri.EscapeDataString(rewardName)+"&notif_reward_hash="+Uri.EscapeDataString(hashedReward ?? "")); 
		}

	}
}

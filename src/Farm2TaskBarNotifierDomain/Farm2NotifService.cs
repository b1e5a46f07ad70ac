/*
 * Polls a remote endpoint for the tray manager and passes each response to it for display. The
 * constructor wires two Windows Forms timers, an early first timer and a recurring poll timer, to
 * one tick handler, with intervals taken from configuration. Start and Stop toggle the shared
 * pollingStarted flag. Each tick stops the first timer if it has not yet fired, then polls only
 * for the matching logged-on user. A closed-connection WebException switches the client to HTTP
 * and retries once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WPFTaskbarNotifier;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using Farm2TaskbarNotifier.Configuration;
using System.Security.Cryptography;
using System.Text;
using Tools = Farm2TaskbarNotifier.Tools;


namespace Farm2TaskBarNotifierDomain
{
    public class Farm2NotifService
    {
        public Forms.Timer pollTimer;
        public Forms.Timer firstTimer;
        public Farm2TrayManager parentHandle;
        private bool pollingStarted;
        /// <summary>
        /// Set on the first tick from either timer; after that the first timer stays stopped and
        /// Stop leaves it alone.
        /// </summary>
        private bool firstTimerRun;
        public bool testedDebug;
        
        public Farm2NotifService(Farm2TrayManager parentHandle)
        {
           
            this.parentHandle = parentHandle;
            pollTimer = new Forms.Timer();
            pollTimer.Tick += new EventHandler(OnPollTimerTick);
            // The recurring interval depends on the rate-limit variant reported by the tray
            // manager.
            pollTimer.Interval = ConfigurationTools.GetEnvPolltimerInterval(parentHandle.GetRateLimitEosVariant());

            
            firstTimer = new Forms.Timer();
            // Both timers share the handler, so whichever fires first does the early poll and
            // stops firstTimer.
            firstTimer.Tick += new EventHandler(OnPollTimerTick);
            firstTimer.Interval = ConfigurationTools.GetEnvFirsttimerInterval();
        
        }

        public  void Start()
        {
            // Repeated Start calls are no-ops while polling is already running.
            if(pollTimer != null && (!pollingStarted))
            {
                pollingStarted = true;
                pollTimer.Start();
                if(firstTimer != null)
                {
                    firstTimer.Start();
                }
            }
        }

        public void Stop()
        {
            if(pollTimer != null && (pollingStarted))
            {
                pollingStarted = false;
                pollTimer.Stop();
                // Once the first timer has run, the tick handler has already stopped it, so only
                // an unfired first timer needs stopping here.
                if(firstTimer != null && ( ! firstTimerRun))
                {
                    firstTimer.Stop();
                }
            }
        }

        private void OnPollTimerTick(object sender, EventArgs e)
        {
            // Ticks that arrive after Stop are ignored because pollingStarted is false.
            if(pollingStarted)
            {
                if(firstTimer != null && (! firstTimerRun))
                {
                    firstTimerRun = true;
                    firstTimer.Stop();
                }

               // Polling needs a non-empty user context equal to the currently logged-on user;
               // another user's session skips the poll.
               if(this.parentHandle.LogonUserContext != "" && this.parentHandle.LogonUserContext == Tools.Tools.GetLoggedOnUser())
               {
                    Tools.Tools.LogMessage("polling now");
                  // extra handle for gathering poll metrics
                  Tools.Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT,"client_request",null,null,null,0);
                  
                  PollWellezoFV2EndPoint(true);
               }
            }
        }

      
        
        private void PollWellezoFV2EndPoint(bool retry)
        {
            string POLLER_END_POINT;
            
            POLLER_END_POINT = ConfigurationTools.GetELBEndpointURL();
            
            try{
                                
                string playerZID = Tools.Tools.GetPlayerZID();
                // Without a player ID there is nothing to poll, so the tick ends quietly.
                if(playerZID == null)
                {
                    return;
                }
              
                // The player ID is appended directly to the endpoint URL.
                var responseData = Tools.Tools.MakeHTTPRequest(POLLER_END_POINT+playerZID);
                
                    parentHandle.PrepareNotification(responseData);
             
            }catch(WebException webEx){
                
                // Only the first call passes retry as true and the recursive call passes false, so
                // each tick falls back to HTTP at most once.
                if(retry && webEx.Message.ToLower().Contains("the underlying connection was closed"))
                {
                    Tools.RegistryTools.EnableHTTP();
                    Tools.Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT,"https_failure","switch_to_http",null,null,0);
                    Tools.Tools.LogMessage("HTTP has been enabled on this client");
                    PollWellezoFV2EndPoint(false);
                }else{
                     Tools.Tools.LogMessage("Unable to fetch data: Either https unknown failure or registry not switched to http");
                }
            }catch(Exception exg){
                Tools.Tools.LogMessage(exg);
            }
        }

        private static HttpWebResponse MakeRequest(string path, string postArgument)
        {
            Tools.Tools.LogMessage("Attempting to make request to: "+path);
            var request = (HttpWebRequest)WebRequest.Create(path);
            
            request.Method = "POST";
            string boundary = Guid.NewGuid().ToString().Replace("-", "");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            Stream stream = request.GetRequestStream();

            // The body is the plain text url=<argument>, encoded as UTF-8.
            string body = string.Format("url={0}", postArgument);
            byte[] wheader = System.Text.Encoding.UTF8.GetBytes(body);
            stream.Write(wheader, 0, wheader.Length);
            stream.Close();

            return (HttpWebResponse)request.GetResponse();
        }

        public static string GetString(Stream thestream)
        {
            // The stream is copied in 16 KB chunks until Read returns 0, then decoded as ASCII, so
            // non-ASCII bytes come out as '?'.
            byte[] buffer = new byte[16 * 1024]; 

            using (MemoryStream ms = new MemoryStream()){
                int read;
                while ((read = thestream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return Encoding.ASCII.GetString(ms.ToArray());
            }
        }
        
    }
}

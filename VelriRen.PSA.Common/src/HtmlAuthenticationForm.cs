/*
 * Hosts a borderless WebView2 dialog that loads a web login page and passes its outcome back to
 * the program. The constructor starts LoadFormAsync, which creates the browser environment,
 * navigates to the built login URL and starts a 500 ms timer. Each tick reads the page's hidden
 * eventStatus input and acts on success, multi-factor and close requests, then writes '0' back and
 * restarts the timer. The loadingAuth flag lets one navigation through each time it is set and
 * cancels the rest. Messages to the page go out as calls to its respondToMessage function.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using VelriRen.PSA.Login.Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelriRen.PSA.Common
{
    public class HtmlAuthenticationForm : PsaForm
    {
        public class AuthenticationDetails
        {
            public string Site { get; set; }
            public string Directory { get; set; }
            public string CompanyName { get; set; }
            public string MemberId { get; set; }
            public string Error { get; set; }
        }
        
        private readonly WebView2 psaBrowser;
        protected Timer eventTimer;
        private AuthenticationDetails authenticationDetails;
        /// <summary>
        /// Set before the first navigation and again when it completes; OnBrowserNavigating lets
        /// one navigation through while it is set and then clears it.
        /// </summary>
        private bool loadingAuth; // if page is in the process of loading
        private string url;
        private readonly Panel loadingPanel;
        /// <summary>
        /// Raised on a success or multi-factor request with the page's authParams, which is null if
        /// eventData is empty.
        /// </summary>
        public event EventHandler<MultiFactorAuthenticationEvent> AuthenticationSucceeded;

        public HtmlAuthenticationForm(AuthenticationDetails authenticationDetails)
        {			
            Width = 480;
            Height = 275;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            // The 25-pixel top padding keeps docked controls below a blank strip at the top of the
            // borderless form.
            Padding = new Padding(1, 25, 1, 1);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            psaBrowser = new WebView2
            {
                Dock = DockStyle.Fill,
                AllowExternalDrop = false
            };

            // LoadFormAsync is async void, so the constructor continues once that method awaits;
            // navigation and the timer start later.
            LoadFormAsync(authenticationDetails);

            psaBrowser.NavigationStarting += OnBrowserNavigating;

            Controls.Add(psaBrowser);

            PictureBox loadingScreen = new PictureBox()
            {
                Image = Properties.Resources.loading_spinner,
            };
            loadingScreen.Size = new Size(150, 150);
            // Centres the 150-pixel spinner and lifts it a further 25 pixels: at 480 by 275 it
            // lands at (165, 37).
            loadingScreen.Location = new Point(Width / 2 - 75, Height / 2 - 75 - 25);
            loadingPanel = new Panel
            {
                Dock = DockStyle.Fill
            };
            loadingPanel.Controls.Add(loadingScreen);
            Controls.Add(loadingPanel);
        }

        private async void LoadFormAsync(AuthenticationDetails authenticationDetails)
        {
            this.authenticationDetails = authenticationDetails;

            // WebView2 keeps its profile data in this folder under the temp path, and every form
            // instance uses the same folder.
            string userDataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Velriren_Manage");
            try
            {
                // A failure to set the loader path is ignored, and environment creation still
                // runs.
                CoreWebView2Environment.SetLoaderDllFolderPath(@"runtimes\win-x64\native");
            }
            catch (Exception)
            {

            }
            try
            {
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(userDataFolder: userDataFolder);
                await psaBrowser.EnsureCoreWebView2Async(env);

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                // Returning here skips navigation and the timer, so the page is never loaded or
                // polled.
                return;
            }

            url = GetAuthenticationUrl();
            url += "&dotnet=true";
            // Random is seeded with the current second (0 to 59), so z differs between loads made
            // in different seconds but repeats within the same second.
            url = String.Concat(url, "&z=", new Random(DateTime.Now.Second).Next(Int32.MaxValue).ToString());
            // Attached only now, so completion handling applies to this navigation;
            // handleDocComplete detaches itself afterwards.
            psaBrowser.NavigationCompleted += handleDocComplete;
            try
            {
                // Must be set before Navigate so that OnBrowserNavigating lets this navigation
                // through.
                loadingAuth = true;
                setLoadingVisible(true);
                psaBrowser.CoreWebView2.Navigate(url);
            }
            catch (COMException e)
            {
                Debug.WriteLine(e.Message);
            }


            // The timer is created once and reused if the method runs again.
            if (eventTimer == null)
            {
                eventTimer = new Timer
                {
                    Interval = 500
                };
                eventTimer.Tick += timeTicked;
            }
            eventTimer.Start();
        }

        /// <summary>
        /// Stops and unhooks the poll timer before the browser is disposed, so no further tick runs
        /// scripts against it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (eventTimer != null)
                {
                    eventTimer.Stop();
                    eventTimer.Tick -= timeTicked;
                    eventTimer.Dispose();
                }
                if (psaBrowser != null)
                {
                    psaBrowser.NavigationStarting -= OnBrowserNavigating;
                    psaBrowser.NavigationCompleted -= handleDocComplete;
                    psaBrowser.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Url Helpers
        /// <summary>
        /// With Directory "v4", company "A B" and member "m1", this gives origin +
        /// "/v4/login/auth/authenticationwrapper.rails?cpy=A+B&amp;mem=m1", because
        /// WebUtility.UrlEncode turns spaces into plus signs.
        /// </summary>
        protected string GetAuthenticationUrl()
        {
            return getOrigin() + @"/" +
                   authenticationDetails.Directory + String.Format("/login/auth/authenticationwrapper.rails?cpy={0}&mem={1}", 
                    System.Net.WebUtility.UrlEncode(authenticationDetails.CompanyName), 
                    System.Net.WebUtility.UrlEncode(authenticationDetails.MemberId));
        }

        /// <summary>
        /// Also sent as the origin field of every message posted to the page.
        /// </summary>
        protected string getOrigin()
        {
            return WebServiceCommunication.GetProtocolName() + authenticationDetails.Site;
        }
        #endregion

        #region Browser Events
        /// <summary>
        /// Allows a navigation only while loadingAuth is set and clears the flag, so when two
        /// navigations come in a row the second is cancelled.
        /// </summary>
        protected void OnBrowserNavigating(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (loadingAuth)
            {
                loadingAuth = false;
            }
            else
            {
                e.Cancel = true;
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// This method handles the different event statuses
        /// </summary>
        /// <param name="eventString">Current eventStatus from our webpage</param>
        private async Task HandleEventStatusAsync(string eventString)
        {
            // Any other status does nothing, including the reset value '0' and the empty string
            // returned after a failed read.
            bool isMFA = eventString == "multiFactorLoginRequest";
            if (eventString == "success" || isMFA)
            {
                var authParams = await getParamsAsync();
                // Shows the spinner over the page before the event is raised.
                setLoadingVisible(true);
                AuthenticationSucceeded(this, new MultiFactorAuthenticationEvent
                {
                    AuthParams = authParams,
                });
            } else if (eventString == "multiFactorCloseRequest")
            {
                onCloseClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a JSON object from eventData
        /// </summary>
        private async Task<string> getParamsAsync()
        {
            // eventData holds JSON with an authParams field; a missing field or a failed read
            // gives null.
            string eventData = await GetInputValueAsync("eventData");
            if (string.IsNullOrEmpty(eventData))
                return null;
            AuthenticationResponse data = JsonConvert.DeserializeObject<AuthenticationResponse>(eventData);
            return data?.authParams;
        }

        /// <summary>
        /// Returns the value of the given input
        /// </summary>
        /// <param name="fieldID">Id name for field</param>
        private async Task<string> GetInputValueAsync(string fieldID)
        {
            try
            {
                var result = await psaBrowser.ExecuteScriptAsync(string.Format(@"document.getElementById('{0}').value", fieldID));
                // ExecuteScriptAsync returns the result as JSON, so a string value arrives quoted
                // and escaped; deserializing yields the plain text, and JSON null yields null.
                return JsonConvert.DeserializeObject<string>(result);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            // Any failure in running or parsing the script reads as an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Updates all of our event related input to their default state, and restarts the timer for new events.
        /// </summary>
        private async Task ResetEventStatusAsync()
        {
            // Skips the script once the browser is disposed or disposing, but still restarts the
            // timer.
            if (psaBrowser != null && !psaBrowser.IsDisposed && !psaBrowser.Disposing)
            {
                await psaBrowser.ExecuteScriptAsync(@"document.getElementById('eventStatus').value = '0';");
            }
            eventTimer?.Start();
        }
        #endregion
        #region Events

        private void setLoadingVisible(bool visible)
        {
            if (visible)
            {
                loadingPanel.BringToFront();
            }
            else
            {
                psaBrowser.BringToFront();
            }
            loadingPanel.Visible = visible;
            Refresh();
        }
        private async void handleDocComplete(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Setting the flag again lets one further navigation, started by the loaded page, go
            // through.
            loadingAuth = true; 
            setLoadingVisible(false);
            // Handles only the first completed navigation.
            psaBrowser.NavigationCompleted -= handleDocComplete;
            if (!string.IsNullOrEmpty(authenticationDetails.Error))
            {
                await showErrorAsync(authenticationDetails.Error);
            }
        }

        private Task showErrorAsync(string error)
        {
            // The page receives { showError: error } inside the message's data field.
            return postMessageAsync(new { showError = error });
        }

        private async Task postMessageAsync(object data)
        {
            var message = JObject.FromObject(new {
                origin = getOrigin(),
                data,
            });
            // ExecuteScriptFunctionAsync serializes message.ToString() again, so respondToMessage
            // receives a single JSON string argument rather than an object.
            await ExecuteScriptFunctionAsync(@"respondToMessage", message.ToString());
        }

        /// <summary>
        /// Timer tick method, which handles changes to our eventStatus input (changed by the authenticationWrapper page)
        /// </summary>
        private async void timeTicked(object sender, EventArgs args)
        {
            // Stopped first so that a slow script round trip cannot overlap the next tick;
            // ResetEventStatusAsync starts it again.
            eventTimer.Stop();
            var eventStatus = await GetInputValueAsync("eventStatus");
            await HandleEventStatusAsync(eventStatus);
            // Writing '0' back stops one page event from being handled twice.
            await ResetEventStatusAsync();
        }
        #endregion
        #region Script Attempts
        /// <summary>
        /// Builds functionName(arg1, arg2); with each argument JSON-serialized, so "f" with 1 and
        /// "x" gives f(1, "x"); and null parameters give f();. An empty name runs nothing and
        /// returns an empty string.
        /// </summary>
        private async Task<string> ExecuteScriptFunctionAsync(string functionName, params object[] parameters)
        {
            if (psaBrowser == null)
            {
                throw new ArgumentNullException(@"psaBrowser");
            }
            if (string.IsNullOrEmpty(functionName)) return string.Empty;
            var script = functionName + "(";
            for (var i = 0; i < parameters?.Length; i++)
            {
                script += JsonConvert.SerializeObject(parameters[i]);
                if (i < (parameters.Length - 1))
                {
                    script += ", ";
                }
            }
            script += ");";
            var returnValue = await psaBrowser.ExecuteScriptAsync(script);
            return JsonConvert.DeserializeObject<string>(returnValue);
        }
        #endregion

        public class MultiFactorAuthenticationEvent : EventArgs
        {
            public string AuthParams; // JSON String we pass back to the authenticationWrapper to obtain our valid session cookie
        }

    }
}

// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2 (package Microsoft.Web.WebView2): no browser engine.
// Navigate fetches the page over HTTP and keeps the values of its input elements; ExecuteScriptAsync
// answers reading and setting an input's value, and JSON null to any other script, as no page script runs.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private static readonly Regex InputRegex = new Regex(@"<input\b([^>]*)>", RegexOptions.IgnoreCase);
        private static readonly Regex AttributeRegex = new Regex(@"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)')");
        private static readonly Regex GetValueRegex = new Regex(@"^document\.getElementById\('([^']*)'\)\.value;?$");
        private static readonly Regex SetValueRegex = new Regex(@"^document\.getElementById\('([^']*)'\)\.value\s*=\s*'([^']*)';?$");

        private readonly Dictionary<string, string> inputValues = new Dictionary<string, string>();

        public bool AllowExternalDrop { get; set; }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            // The environment argument is ignored and the returned task is already complete, while
            // the real control starts a browser process and finishes later.
            CoreWebView2 = new CoreWebView2(this);
            return Task.FromResult(0);
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            script = script.Trim();
            string result = null;
            lock (inputValues)
            {
                var set = SetValueRegex.Match(script);
                var get = GetValueRegex.Match(script);
                if (set.Success)
                {
                    result = inputValues[set.Groups[1].Value] = set.Groups[2].Value;
                }
                else if (get.Success)
                {
                    inputValues.TryGetValue(get.Groups[1].Value, out result);
                }
            }
            return Task.FromResult(JsonConvert.SerializeObject(result));
        }

        internal async void Navigate(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs();
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                return;
            }

            var page = string.Empty;
            try
            {
                using (var client = new WebClient())
                {
                    page = await client.DownloadStringTaskAsync(uri);
                }
            }
            catch (WebException)
            {
            }

            // If the download fails, the page stays empty and no inputs are kept.
            // NavigationCompleted is still raised here without any failure flag, unlike the real
            // control, whose completed event args report IsSuccess as false.
            lock (inputValues)
            {
                inputValues.Clear();
                foreach (Match input in InputRegex.Matches(page))
                {
                    var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Match attribute in AttributeRegex.Matches(input.Groups[1].Value))
                    {
                        attributes[attribute.Groups[1].Value] = WebUtility.HtmlDecode(attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Value);
                    }
                    string id, value;
                    if (attributes.TryGetValue("id", out id))
                    {
                        inputValues[id] = attributes.TryGetValue("value", out value) ? value : string.Empty;
                    }
                }
            }

            Action completed = () => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
            if (IsHandleCreated)
            {
                BeginInvoke(completed);
            }
            else
            {
                completed();
            }
        }
    }
}

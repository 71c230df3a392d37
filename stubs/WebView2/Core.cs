// Stand-in for Microsoft.Web.WebView2.Core (package Microsoft.Web.WebView2): no browser engine.
// Only the members that VelriRen.PSA.Common calls. Navigation fetches the page over HTTP and keeps
// the values of its input elements; see WinForms.cs.
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        public static void SetLoaderDllFolderPath(string folderPath)
        {
        }

        public static async Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            // the real environment is made asynchronously
            await Task.Yield();
            return new CoreWebView2Environment();
        }
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 control;

        internal CoreWebView2(WinForms.WebView2 control)
        {
            this.control = control;
        }

        public void Navigate(string uri)
        {
            control.Navigate(uri);
        }
    }

    public class CoreWebView2NavigationStartingEventArgs : System.EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : System.EventArgs
    {
    }
}

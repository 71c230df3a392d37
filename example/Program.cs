/*
 * Reads the command-line options and chooses HTTP or SSL communication from the site's scheme. It
 * then runs a sign-in form on the WinForms message loop and prints the auth params when sign-in
 * succeeds. Main returns 0 for a help request or a successful sign-in, and 1 for invalid options
 * or a form closed without success.
 */
using System;
using System.Windows.Forms;
using VelriRen.PSA.Common;
using VelriRen.PSA.Login.Common;

namespace Example
{
    /// <summary>
    /// Signs a member in through the server's authentication page and prints the auth params.
    /// Example.exe /site:http://127.0.0.1:8088 /company:acme /username:member1 /path:psa
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WinForms controls and the message loop run on a single-threaded apartment thread, which
        /// this attribute gives to Main.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var parameters = new CommandLineParameterParser(args);
            if (parameters.HelpRequested || !parameters.IsValidCommandLineParameters)
            {
                Console.WriteLine(CommandLineParameterParser.HelpInfo);
                Console.WriteLine("/path\t\tSpecifies the server's directory.");
                return parameters.HelpRequested ? 0 : 1;
            }

            // The protocol is taken from the site as ClientConfig splits it.
            Uri uri;
            var protocol = Uri.TryCreate(parameters.Site, UriKind.Absolute, out uri) ? uri.Scheme : "";
            // Any other scheme, the empty one included, selects SSL.
            WebServiceCommunication.CommunicationType = protocol == "http" ? WebServiceCommunicationType.HTTP : WebServiceCommunicationType.SSL;

            var form = new HtmlAuthenticationForm(new HtmlAuthenticationForm.AuthenticationDetails
            {
                Site = protocol == "" ? parameters.Site : parameters.Site.Replace($"{protocol}://", ""),
                Directory = parameters.Path,
                CompanyName = parameters.CompanyName,
                MemberId = parameters.UserName,
            });
            var signedIn = false;
            // The handler sets the captured flag before it closes the form, so the flag is already
            // set when Application.Run returns.
            form.AuthenticationSucceeded += (sender, e) =>
            {
                signedIn = true;
                Console.WriteLine(e.AuthParams);
                form.Close();
            };
            // This blocks until the form closes, whether the handler or the user closes it.
            Application.Run(form);
            return signedIn ? 0 : 1;
        }
    }
}

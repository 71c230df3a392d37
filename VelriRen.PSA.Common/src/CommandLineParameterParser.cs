/*
 * Parses command-line arguments of the form /name:value into login settings when the parser is
 * constructed. Each argument is lowercased and matched by prefix against the recognized names, and
 * the text after the first colon becomes the value. Any unmatched argument is kept unchanged in
 * PassthroughParameters. Results are exposed as read-only properties, except Path and
 * PassthroughParameters, which can also be replaced from outside.
 */
using System.Collections.Generic;

namespace VelriRen.PSA.Common
{
    public class CommandLineParameterParser
    {
        public enum ParameterName
        {
            username,
            password,
            company,
            site,
            autologin,
            debug,
            trace,
            // Keep path the last item.
            path
        }

        public const string ParameterPrefix = "/";
        public const string ParameterSeparator = ":";
        public const string ParameterNameHelp = "?";

        private bool helpRequested = false;
        private string userName = string.Empty;
        private string password = string.Empty;
        private string companyName = string.Empty;
        private string site = string.Empty;
        private bool autoLogin = false;
        private bool debug = false;
        /// <summary>
        /// Default used when /debug is given without a port, or not given at all.
        /// </summary>
        private string debugPort = "9876";
        private bool trace = false;
        private bool existCommandLineParameters = false;
        /// <summary>
        /// Becomes true as soon as any recognized switch other than /path appears; unmatched
        /// arguments never reset it.
        /// </summary>
        private bool isValidCommandLineParameters = false;

        string[] commandLineParameters;

        /// <summary>
        /// Lists only the help, username, password, company, site and autologin switches.
        /// </summary>
        public static string HelpInfo
        {
            get
            {
                return "/?\t\tCommand line parameter help." + System.Environment.NewLine +
                       "/" + ParameterName.username + "\tSpecifies the user name." + System.Environment.NewLine +
                       "/" + ParameterName.password + "\t\tSpecifies the user password." + System.Environment.NewLine +
                       "/" + ParameterName.company + "\t\tSpecifies the company name." + System.Environment.NewLine +
                       "/" + ParameterName.site + "\t\tSpecifies the server site url." + System.Environment.NewLine +
                       "/" + ParameterName.autologin + "\tAutomatically login.";
            }
        }

        public bool HelpRequested
        {
            get
            {
                return helpRequested;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
        }

        public string CompanyName
        {
            get
            {
                return companyName;
            }
        }

        public string Site
        {
            get
            {
                return site;
            }
        }

        public bool AutoLogin
        {
            get
            {
                return autoLogin;
            }
        }
        public bool Debug
        {
            get
            {
                return debug;
            }
        }
        public string DebugPort
        {
            get
            {
                return debugPort;
            }
        }

        public bool Trace
        {
            get
            {
                return trace;
            }
        }

        public string Path { get; set; }

        public bool ExistCommandLineParameters
        {
            get
            {
                return existCommandLineParameters;
            }
        }

        public bool IsValidCommandLineParameters
        {
            get
            {
                return isValidCommandLineParameters;
            }
        }

        /// <summary>
        /// The array must not be null, since Length is read. An empty array skips parsing and
        /// leaves every default in place.
        /// </summary>
        public CommandLineParameterParser(string[] commandLineParameters)
        {
            this.commandLineParameters = commandLineParameters;
            // Created before parse runs, because parse appends to it.
            PassthroughParameters = new List<string>();
            existCommandLineParameters = (commandLineParameters.Length != 0);
            if (existCommandLineParameters)
                parse();
        }

        public List<string> PassthroughParameters;

        private string parseParameterValue(string parameter)
        {
            return parameter.Substring(parameter.IndexOf(ParameterSeparator) + 1);
        }

        private void parse()
        {
            isValidCommandLineParameters = false;

            foreach (var parameter in commandLineParameters)
            {
                var lowercaseParameter = parameter.ToLower();
                // Because matching is by prefix, "/?x" also requests help and "/sitename:x" counts
                // as /site. Branches are tried in this order and the first match wins.
                if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterNameHelp))
                {
                    helpRequested = true;
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.username.ToString()))
                {
                    // The value is taken from the lowercased argument, so "/UserName:Bob" stores
                    // "bob"; the same holds for company, site and path.
                    userName = parseParameterValue(lowercaseParameter);
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.password.ToString()))
                {
                    // This is the only value read from the original argument, so password case is
                    // kept: "/Password:AbC" stores "AbC".
                    password = parseParameterValue(parameter);
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.company.ToString()))
                {
                    companyName = parseParameterValue(lowercaseParameter);
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.site.ToString()))
                {
                    site = parseParameterValue(lowercaseParameter);
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.autologin.ToString()))
                {
                    autoLogin = true;
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.debug.ToString()))
                {
                    debug = true;
                    // Only "/debug:port" changes the port; a bare "/debug" keeps 9876.
                    if (lowercaseParameter.Contains(":"))
                    {
                        debugPort = parseParameterValue(lowercaseParameter);
                    }

                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.trace.ToString()))
                {
                    trace = true;
                    isValidCommandLineParameters = true;
                }
                else if (lowercaseParameter.StartsWith(ParameterPrefix + ParameterName.path.ToString()))
                {
                    // /path sets Path but, unlike the other switches, does not mark the parameters
                    // as valid.
                    this.Path = parseParameterValue(lowercaseParameter);
                }
                else
                {
                    // The original, non-lowercased text is kept.
                    PassthroughParameters.Add(parameter);
                }
            }
        }
    }
}

/*
 * Builds the command line for the login browser process from a set of settings. Each setter stores
 * a raw value, and the matching getter turns it into a "/name=value" switch.
 * getCommandLineParameterString collects the switches in a fixed order, appends any
 * AdditionalArguments, joins them with spaces and returns the result. Before returning, it writes
 * a copy to debug output with the hash, ssoSession and ssoAccessToken values masked; the returned
 * string keeps them intact.
 */
using VelriRen.PSA.Login;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
namespace VelriRen.PSA.Common
{
    public class CefArguments
    {
        private string debugPort;
        private string member;
        private string hash;
        private string context;
        private string site;
        private string directory;
        private string company;
        private string cache;
        private string locale;
        private string cwVersion;
        private string cwLoginVersion;
        private string ssoSession;
        private string ssoAccessToken;
        private string isTranslationActive;
        public bool IsDebugMode { get; set; }
        public bool IsSsl { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public bool IsDotNetUpdateAvailable { get; set; }

        /// <summary>
        /// Debug switches are emitted only when IsDebugMode is true. Otherwise the getter returns
        /// an empty string, which still takes a slot when the switches are joined.
        /// </summary>
        public string DebugMode
        {
            get
            {
                if (IsDebugMode)
                {
                    return "/external-devtools";
                }
                else
                    return "";
            }
        }

        public string DebugPort
        {
            get {
                if (IsDebugMode)
                {
                    return "/debugport=" + this.debugPort;
                }
                else
                    return "";
            }
            set => this.debugPort = value;
        }

        /// <summary>
        /// An unset value concatenates as empty, so an unset member yields "/member=" with nothing
        /// after it.
        /// </summary>
        public string Member { get => "/member=" + this.member; set => this.member = value; }

        public string Hash { get => "/hash=" + this.hash; set => this.hash = value; }

        public string Context { get => "/context=" + this.context; set => this.context = value; }

        public string Site { get => "/site=" + this.site; set => this.site = value; }

        public string Directory { get => "/dir=" + this.directory; set => this.directory = value; }

        public string Company { get => "/company=" + this.company; set => this.company = value; }

        /// <summary>
        /// Cache, CwVersion, SsoSession, SsoAccessToken and IsTranslationActive wrap their value in
        /// double quotes, so it may contain spaces; the other switches are unquoted.
        /// </summary>
        public string Cache { get => "/cache=\"" + this.cache + "\""; set => this.cache = value; }

        /// <summary>
        /// bool.ToString gives "True" or "False", lowered here to "true" or "false".
        /// </summary>
        public string Ssl => "/ssl=" + this.IsSsl.ToString().ToLower();

        public string Locale { get => "/locale=" + this.locale; set => this.locale = value; }

        public string CwVersion { get => "/cwVersion=\"" + this.cwVersion + "\""; set => this.cwVersion = value; }

        /// <summary>
        /// One property yields two switches: the login version plus "/osVersion=", set to x64 or
        /// x86 from Utilities.Is64BitOperatingSystem().
        /// </summary>
        public string CwLoginVersion { get =>
                String.Format(
                  "/cwLoginVersion=\"{0}\" /osVersion={1}", this.cwLoginVersion,
                        Utilities.Is64BitOperatingSystem() ? "x64" : "x86"
                    );
            set => this.cwLoginVersion = value;
        }
        public string DotNetUpdateAvailable
        {
            get
            {
                if (IsDotNetUpdateAvailable)
                {
                    return "/dotNetUpdateAvailable=true";
                }
                else
                    return "";
            }
        }
        public string SsoSession { get => "/ssoSession=\"" + this.ssoSession + "\""; set => this.ssoSession = value; }
        public string SsoAccessToken { get => "/ssoAccessToken=\"" + this.ssoAccessToken + "\""; set => this.ssoAccessToken = value; }
        /// <summary>
        /// A null or empty value is sent as "false"; any other value is lowercased, so "True"
        /// becomes "true".
        /// </summary>
        public string IsTranslationActive
        {
            get
            {
                if (String.IsNullOrEmpty(this.isTranslationActive))
                {
                    return "/isTranslationActive=\"false\"";
                }
                else
                    return "/isTranslationActive=\"" + this.isTranslationActive.ToLower() + "\"";
            }
            set => this.isTranslationActive = value;
        }
        public List<string> AdditionalArguments { get; set; }

        public string getCommandLineParameterString()
        {
            // The capacity is only an initial size hint; the list grows as needed.
            var result = new List<String>(16 + AdditionalArguments?.Count ?? 0 )
            {
                this.DebugMode,
                this.DebugPort,
                this.Member,
                this.Hash,
                this.Context,
                this.Site,
                this.Directory,
                this.Company,
                this.Cache,
                this.Ssl,
                this.Locale,
                this.CwVersion,
                this.CwLoginVersion,
                this.DotNetUpdateAvailable,
                this.SsoSession,
                this.IsTranslationActive,
                this.SsoAccessToken
            };
            if (this.AdditionalArguments != null)
            {
                result.AddRange(this.AdditionalArguments);
            }
            // Empty switches from DebugMode, DebugPort and DotNetUpdateAvailable still add a
            // separator, so the result can contain runs of spaces.
            var args = String.Join(" ", result.ToArray());
            // The lazy match stops at the next slash, so "/hash=abc /context=x" is logged as
            // "/hash=* /context=x". The second pattern turns ssoSession="xyz" into ssoSession="*".
            // Only the logged copy is masked.
            var redactedHash = Regex.Replace(args, "hash=(.*?)/", "hash=* /");
            redactedHash = Regex.Replace(redactedHash, "(ssoSession|ssoAccessToken)=\"(.*?)\"", "$1=\"*\"");
            Debug.WriteLine("LoginForm Args = " + redactedHash);
            return args;
        }
    }
}

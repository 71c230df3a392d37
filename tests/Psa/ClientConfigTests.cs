/*
 * Exercises the per-user client settings: an XML file in the cache folder that a new ClientConfig
 * creates when absent, UpdateConfig rewrites, and a later instance reads back. It also covers the
 * static folder helpers, the startup-program lookup, the verification log, and the protocol prefix
 * chosen from the communication type. The first two tests share one application.xml path: the
 * first deletes it and the second later overwrites it with an older layout. Tests that change
 * process-wide state, such as environment variables or the static CommunicationType, undo it in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using VelriRen.PSA.Login.Common;
using Xunit;

namespace VelriRen.Tests.Psa
{
    public class ClientConfigTests
    {
        private static readonly char Separator = Path.DirectorySeparatorChar;
        private static readonly string ApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Computed once when the class loads, from the same cache folder that the paths test
        /// expects under ApplicationData.
        /// </summary>
        private static readonly string ConfigFile = Path.Combine(ClientConfig.GetCachePath(), "application.xml");

        [Fact]
        public void ConfigFileIsCreatedUpdatedAndLoadedWithTheProtocolSplitFromTheSite()
        {
            // Removing the file makes the constructor take the create path, which must write a new
            // file with an empty username and protocol. File.Delete does nothing when the file is
            // absent.
            File.Delete(ConfigFile);

            var created = new ClientConfig();
            Assert.True(File.Exists(ConfigFile));
            Assert.Equal("", created.Username);
            Assert.Equal("", created.Protocol);

            created.UpdateConfig("jdoe", "acme", "https://psa.example.com:8443", "https://sso.example.com");
            // A second instance re-reads the file, so these asserts check what was persisted
            // rather than the fields of created.
            var loaded = new ClientConfig();
            Assert.Equal("jdoe", loaded.Username);
            Assert.Equal("acme", loaded.CompanyName);
            Assert.Equal("https", loaded.Protocol);
            Assert.Equal("psa.example.com:8443", loaded.Site);
            Assert.Equal("https://sso.example.com", loaded.SsoSignInUrl);
            // Clearing leaves Protocol null, not the empty string that a new or scheme-less file
            // gives.
            loaded.ClearSavedProtocol();
            Assert.Null(loaded.Protocol);
        }

        [Fact]
        public void UpdateRequiresEveryFieldAndAddsTheSsoAttributeToAnOlderFile()
        {
            var config = new ClientConfig();
            // Empty and null both count as missing, and each message names the lowercase XML
            // attribute.
            Assert.Equal("username is Required", Assert.Throws<ApplicationException>(() => config.UpdateConfig("", "acme", "site", null)).Message);
            Assert.Equal("companyname is Required", Assert.Throws<ApplicationException>(() => config.UpdateConfig("jdoe", null, "site", null)).Message);
            Assert.Equal("site is Required", Assert.Throws<ApplicationException>(() => config.UpdateConfig("jdoe", "acme", "", null)).Message);

            // This older layout has no ssoSignInUrl attribute and a site without a scheme, so
            // loading must default both SsoSignInUrl and Protocol to the empty string.
            File.WriteAllText(ConfigFile, "<config login=\"\" username=\"old\" companyname=\"old\" site=\"psa.example.com\" />");
            var older = new ClientConfig();
            Assert.Equal("", older.SsoSignInUrl);
            Assert.Equal("", older.Protocol);
            Assert.Equal("psa.example.com", older.Site);

            // Updating such a file has to add the missing attribute, so the result is read
            // straight from disk with XmlDocument instead of through ClientConfig.
            older.UpdateConfig("jdoe", "acme", "psa.example.com", "https://sso.example.com");
            var file = new XmlDocument();
            file.Load(ConfigFile);
            Assert.Equal("https://sso.example.com", file.SelectSingleNode("/config/@ssoSignInUrl").Value);
            Assert.Equal("jdoe", file.SelectSingleNode("/config/@username").Value);
        }

        [Fact]
        public void PathsOfTheRootCacheLoginAndLegacyFolders()
        {
            // The root and cache paths end with a separator; the login assembly path does not.
            var root = ApplicationData + Separator + "VelriRen" + Separator;
            Assert.Equal(root, ClientConfig.GetRootPath());
            Assert.Equal(root + "cache" + Separator, ClientConfig.GetCachePath());
            Assert.Equal(root + "login", ClientConfig.GetLoginAssemblyPath());
            // The Psa cache location adds a psa segment, and LocalSettings moves the base to
            // LocalApplicationData.
            Assert.Equal(root + "psa" + Separator, ClientConfig.GetRootPath(PsaAppFilesLocation.ApplicationData, PsaCacheFilesLocation.Psa));
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assert.Equal(local + Separator + "VelriRen" + Separator + "psa" + Separator, ClientConfig.GetLegacyRootPath(PsaAppFilesLocation.LocalSettings));
            Assert.Equal(local + Separator + "VelriRen" + Separator + "psa" + Separator + "cache" + Separator,
                         ClientConfig.GetCachePath(PsaAppFilesLocation.LocalSettings, PsaCacheFilesLocation.Psa));
        }

        [Fact]
        public void StartupApplicationIsLookedForInBothProgramFilesFolders()
        {
            // Fresh temporary folders are assigned to ProgramW6432 and ProgramFiles(x86), so the
            // lookup sees only the files this test writes.
            var programFiles = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pf-" + Guid.NewGuid().ToString("N"))).FullName;
            var programFiles86 = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pf86-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("ProgramW6432", programFiles);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles86);
            try
            {
                // Neither folder holds velriren\psa.net\VelriRenManage.exe yet, so the lookup
                // returns null.
                Assert.Null(ClientConfig.GetVelriRenStartupApplicationPath());

                var manage86 = Path.Combine(Directory.CreateDirectory(Path.Combine(programFiles86, "velriren", "psa.net")).FullName, "VelriRenManage.exe");
                File.WriteAllText(manage86, "");
                Assert.Equal(manage86, ClientConfig.GetVelriRenStartupApplicationPath());

                // With the program in both folders, the ProgramW6432 copy takes precedence.
                var manage = Path.Combine(Directory.CreateDirectory(Path.Combine(programFiles, "velriren", "psa.net")).FullName, "VelriRenManage.exe");
                File.WriteAllText(manage, "");
                Assert.Equal(manage, ClientConfig.GetVelriRenStartupApplicationPath());
            }
            finally
            {
                // Setting a variable to null removes it from this process's environment.
                Environment.SetEnvironmentVariable("ProgramW6432", null);
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            }
        }

        [Fact]
        public void LogAppendsATimedLineBesideTheApplication()
        {
            ClientConfig.Log("checked 3 files");

            // The log sits in the application's base directory and is appended to, so only the
            // last line is checked: the message must follow a bracketed yyyy-MM-dd HH:mm:ss stamp.
            var line = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signature_verification.log")).Last();
            Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] checked 3 files$", line);
        }

        [Fact]
        public void ProtocolNameFollowsTheCommunicationType()
        {
            // CommunicationType is static and seen by the rest of the process, so its value is
            // saved here and restored in finally.
            var communicationType = WebServiceCommunication.CommunicationType;
            try
            {
                WebServiceCommunication.CommunicationType = WebServiceCommunicationType.SSL;
                Assert.Equal("https://", WebServiceCommunication.GetProtocolName());
                WebServiceCommunication.CommunicationType = WebServiceCommunicationType.HTTP;
                Assert.Equal("http://", WebServiceCommunication.GetProtocolName());
                // 7 is cast to an enum value that is neither SSL nor HTTP, which must throw
                // instead of returning a prefix.
                WebServiceCommunication.CommunicationType = (WebServiceCommunicationType)7;
                Assert.Equal("Unknown protocol", Assert.Throws<ApplicationException>(() => WebServiceCommunication.GetProtocolName()).Message);
            }
            finally
            {
                WebServiceCommunication.CommunicationType = communicationType;
            }
        }
    }
}

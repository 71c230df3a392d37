/*
 * Runs client code against a local PSA server and checks what comes back. Each test first writes
 * input files into the server's data folder or into the member's cache directory, then calls the
 * client code. All tests in the "PSA server" collection share one server instance, and xUnit runs
 * tests in one collection one after another. The download-failure test serves a hand-written HTTP
 * reply from its own TCP listener instead of the shared server. The sign-in form test runs on the
 * shared UI thread, so its dialog and event handler run on the thread that owns the message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using VelriRen.PSA.Common;
using VelriRen.PSA.Common.Exceptions;
using VelriRen.PSA.Login.Common;
using VelriRen.Tests.Support;
using Xunit;

namespace VelriRen.Tests.PsaCommon
{
    /// <summary>
    /// The parts of VelriRen.PSA.Common that talk to the PSA server.
    /// </summary>
    [Collection("PSA server")]
    public class PsaServerTests
    {
        /// <summary>
        /// The "common" filelist reaches the Tickets screen through the include element. The screen
        /// also lists logo.png again, with a later timestamp. Its DLL has type "Control" with a
        /// capital C.
        /// </summary>
        private const string ModuleFilesXml = @"<dependencies>
  <latestlogin version=""25.2.0.0"" />
  <filelist name=""common"">
    <file src=""common/VelriRen.Controls.dll"" type=""control"" timestamp=""2025-01-02T03:04:05"" />
    <file src=""common/logo.png"" type=""image"" timestamp=""2025-01-02T03:04:05"" />
  </filelist>
  <module name=""Service"">
    <include name=""common"" />
    <screen name=""Tickets"">
      <file src=""service/Tickets.dll"" type=""Control"" timestamp=""2025-02-03T04:05:06"" />
      <file src=""common/logo.png"" type=""image"" timestamp=""2025-02-03T04:05:06"" />
    </screen>
    <screen name=""Board"">
      <file src=""service/Board.dll"" type=""control"" timestamp=""2025-02-03T04:05:06"" />
    </screen>
  </module>
</dependencies>";

        /// <summary>
        /// There is one instance for the whole collection, so tests write to different paths under
        /// the same data folder.
        /// </summary>
        private readonly PsaServerFixture server;

        public PsaServerTests(PsaServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task ClearCefCacheForMemberKeepsOnlyTheCustomDictionary()
        {
            // The cache path is derived from member, site, directory and company; the directory
            // may not exist yet, hence the CreateDirectory call.
            var cache = await ClientConfig.GetCacheDirectoryAsync(PsaServerFixture.Member, server.Site, PsaServerFixture.Directory, PsaServerFixture.Company);
            Directory.CreateDirectory(cache);
            // Two of the five names begin with the name to keep, "custom.dic".
            foreach (var file in new[] { "custom.dic", "custom.dic.backup", "index", "data_1", "Cookies" })
            {
                File.WriteAllText(Path.Combine(cache, file), file);
            }

            await ClearCacheHelper.ClearCefCacheForMemberAsync(PsaServerFixture.Member, server.Site, PsaServerFixture.Directory, PsaServerFixture.Company, "custom.dic");

            // The expected result keeps both names that start with "custom.dic" and deletes the
            // other three. Ordinal sorting makes the check independent of the order GetFiles
            // returns.
            Assert.Equal(new[] { "custom.dic", "custom.dic.backup" }, Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));

            // a file that cannot be deleted, as one the browser holds, leaves the others to be deleted one by one
            var locked = Path.Combine(cache, "locked");
            File.WriteAllText(locked, "locked");
            // This recreates a deletable file, so the second clear has something to remove besides
            // the locked one.
            File.WriteAllText(Path.Combine(cache, "index"), "index");
            // chattr +i sets the Linux immutable flag, which makes deletion fail even for the
            // owner. The assert stops the test if the flag could not be set.
            Assert.Equal(0, run("chattr", "+i " + locked));
            try
            {
                await ClearCacheHelper.ClearCefCacheForMemberAsync(PsaServerFixture.Member, server.Site, PsaServerFixture.Directory, PsaServerFixture.Company, "custom.dic");
            }
            finally
            {
                // The flag is cleared even when the clear throws, so the file can be removed
                // later.
                run("chattr", "-i " + locked);
            }
            // "index" is gone although "locked" could not be deleted.
            Assert.Equal(new[] { "custom.dic", "custom.dic.backup", "locked" }, Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }

        /// <summary>
        /// Starts the program, blocks until it exits and returns its exit code. The arguments are
        /// passed as a single command-line string.
        /// </summary>
        private static int run(string program, string arguments)
        {
            using (var process = System.Diagnostics.Process.Start(program, arguments))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void ModuleFilesFromTheServerGiveTheScreensFilesAndTheLoginUpdate()
        {
            Directory.CreateDirectory(Path.Combine(server.DataFolder, PsaServerFixture.Company));
            // The server reads this file from a folder named after the company inside its data
            // folder.
            File.WriteAllText(Path.Combine(server.DataFolder, PsaServerFixture.Company, "modulefiles.xml"), ModuleFilesXml);

            // This constructor fetches the dependency XML from the server for the given site,
            // directory and company.
            var moduleFiles = new ModuleFiles(server.Site, PsaServerFixture.Directory, PsaServerFixture.Company);

            var files = moduleFiles.GetFiles("Service", "Tickets").OrderBy(file => file.FileName, StringComparer.Ordinal).ToList();
            // Tickets gets the included common files plus its own, with logo.png only once.
            // Board's DLL is not included.
            Assert.Equal(new[] { "common/VelriRen.Controls.dll", "common/logo.png", "service/Tickets.dll" }, files.Select(file => file.FileName));
            // "Control" and "control" both map to FileTypeInfo.Control.
            Assert.Equal(new[] { FileTypeInfo.Control, FileTypeInfo.Image, FileTypeInfo.Control }, files.Select(file => file.FileType).ToArray());
            // files[1] is logo.png, and its date is the filelist's timestamp, not the later one
            // the screen lists.
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), files[1].LastModifiedDate);
            Assert.Equal("25.2.0.0", moduleFiles.GetLatestLoginVersionNumber());
            // an update needs a newer latest login and a newer login show version than the running one
            Assert.True(moduleFiles.IsLoginVersionUpdateAvailable(new Version(25, 0, 9, 0)));
            Assert.False(moduleFiles.IsLoginVersionUpdateAvailable(new Version(25, 1, 0, 0)));
            // A null running version gives false instead of throwing.
            Assert.False(moduleFiles.IsLoginVersionUpdateAvailable(null));
        }

        [Fact]
        public void ModuleFilesRulesAndErrors()
        {
            // This constructor parses the XML string directly, without calling the server.
            var withoutLatestLogin = new ModuleFiles("<dependencies><module name=\"Service\" /></dependencies>");
            Assert.Null(withoutLatestLogin.GetLatestLoginVersionNumber());
            Assert.False(withoutLatestLogin.IsLoginVersionUpdateAvailable(new Version(1, 0, 0, 0)));
            Assert.True(withoutLatestLogin.CompareVersions(new Version(25, 1, 0, 0), "25.1"));
            Assert.True(withoutLatestLogin.CompareVersions(new Version(25, 1, 0, 0), "25.1.0.1"));
            Assert.False(withoutLatestLogin.CompareVersions(new Version(25, 1, 2, 0), "25.1.1.9"));

            // For an unknown company, the server's fault reaches the caller as a SoapException.
            Assert.Throws<SoapException>(() => new ModuleFiles(server.Site, PsaServerFixture.Directory, "no-such-company"));
        }

        /// <summary>
        /// Report may be called from thread-pool continuations of the download, so every update
        /// happens under a lock on the list.
        /// </summary>
        private class ProgressRecorder : IProgress<FileDownloadDetails>
        {
            public readonly List<long> BytesDownloaded = new List<long>();
            public long TotalBytes;

            public void Report(FileDownloadDetails value)
            {
                lock (BytesDownloaded)
                {
                    BytesDownloaded.Add(value.BytesDownloaded);
                    TotalBytes = value.TotalBytes;
                }
            }
        }

        [Fact]
        public async Task FileDownloaderUnzipsTheFileAndReportsProgress()
        {
            // This gives 48,890 bytes of repetitive text (10×7 + 90×8 + 900×9 + 4000×10), which
            // gzip shrinks well below its size.
            var content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 5000).Select(i => $"line {i}\n")));
            Directory.CreateDirectory(Path.Combine(server.DataFolder, "controls"));
            File.WriteAllBytes(Path.Combine(server.DataFolder, "controls", "Tickets.dll"), content);
            var progress = new ProgressRecorder();
            // The path matches the file written under the data folder's controls directory.
            var downloader = new FileDownloader(new VelriRen.PSA.Common.FileInfo("controls/Tickets.dll", FileTypeInfo.Control, DateTime.Now), progress);

            var downloaded = await downloader.DownloadBinaryFileAsync($"http://{server.Site}/controls/Tickets.dll");

            Assert.Equal(content, downloaded);
            // gzip: fewer bytes came than the file holds
            Assert.InRange(progress.TotalBytes, 1, content.Length - 1);
            // A first report of 0 comes before any bytes arrive, and the last report equals the
            // total.
            Assert.Equal(0, progress.BytesDownloaded.First());
            Assert.Equal(progress.TotalBytes, progress.BytesDownloaded.Last());
            Assert.Equal("controls/Tickets.dll", downloader.Details.File.FileName);
        }

        [Fact]
        public async Task FileDownloaderFailsOnAShortDownload()
        {
            // Port 0 lets the operating system choose a free loopback port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var answer = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var request = new byte[4096];
                    // A single read is enough to take the request off the socket before replying.
                    stream.Read(request, 0, request.Length);
                    // The header promises 1000 bytes, but ten are sent before the connection
                    // closes, leaving the body 990 bytes short.
                    var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\nConnection: close\r\n\r\nonly ten b");
                    stream.Write(response, 0, response.Length);
                }
            });
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/controls/Board.dll";

            // Both a default FileInfo and a null progress are accepted.
            var error = await Assert.ThrowsAsync<ModuleFileDownloadException>(() => new FileDownloader(new VelriRen.PSA.Common.FileInfo(), null).DownloadBinaryFileAsync(url));

            Assert.Equal($"Failed to download file from URL: [{url}]", error.Message);
            // Awaiting the server task surfaces any exception it threw.
            await answer;
            listener.Stop();
        }

        [Fact]
        public void HtmlAuthenticationFormRaisesAuthenticationSucceededWithThePagesAuthParams()
        {
            // ShowDialog blocks inside this lambda until the handler closes the form. If the event
            // never fires, UiThread.Run fails after 30 seconds.
            var authParams = UiThread.Run(() =>
            {
                string signedInParams = null;
                var form = new HtmlAuthenticationForm(new HtmlAuthenticationForm.AuthenticationDetails
                {
                    Site = server.Site,
                    Directory = PsaServerFixture.Directory,
                    CompanyName = "a&b co",
                    MemberId = PsaServerFixture.Member,
                });
                form.AuthenticationSucceeded += (sender, e) =>
                {
                    signedInParams = e.AuthParams;
                    form.Close();
                };
                form.ShowDialog();
                return signedInParams;
            });

            // AuthParams is a JSON object string with the company, member and session of the
            // sign-in.
            var signedIn = JObject.Parse(authParams);
            Assert.Equal("a&b co", (string)signedIn["companyName"]);
            Assert.Equal(PsaServerFixture.Member, (string)signedIn["memberId"]);
            Assert.False(string.IsNullOrEmpty((string)signedIn["sessionId"]));
        }
    }
}

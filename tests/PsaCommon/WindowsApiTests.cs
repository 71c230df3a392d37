/*
 * Tests code that calls platform APIs: font lookup, starting the embedded browser process, and
 * clearing the cached entries for a site. The browser is a shell script that writes its arguments
 * to a file. The cache is a text file named by the URLCACHE_FILE environment variable, with one
 * URL per line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using VelriRen.PSA.Common;
using Xunit;

namespace VelriRen.Tests.PsaCommon
{
    /// <summary>
    /// The parts that call the Windows API (a stand-in under Mono).
    /// </summary>
    public class WindowsApiTests
    {
        [Fact]
        public void GetFontGivesTheRobotoFont()
        {
            var font = PsaStyle.GetFont(12);

            Assert.Equal("Roboto", font.Name);
            Assert.Equal(12, font.Size);
        }

        [Fact]
        public void CefProcessStartsTheBrowserWithTheCommandLine()
        {
            // A GUID in the folder name keeps runs from sharing files.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cef-" + Guid.NewGuid().ToString("N"))).FullName;
            var browser = Path.Combine(folder, "browser.sh");
            var recorded = Path.Combine(folder, "arguments.txt");
            // records its arguments and stays alive longer than CefProcess looks for its window
            File.WriteAllText(browser, "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + recorded + ".part\nmv " + recorded + ".part " + recorded + "\nexec sleep 65\n");
            // The script needs the execute bit before Process can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();

            // Start runs on a background thread, so the test can go on while it runs and the
            // process can exit without joining it.
            new Thread(() => new CefProcess(browser, CefArgumentsTests.NewArguments(), 10, 20).Start()) { IsBackground = true }.Start();

            // This polls for up to 10 seconds in 100 ms steps. The script writes to a ".part" file
            // and then renames it, so the loop never reads a half-written file.
            for (var waited = 0; !File.Exists(recorded) && waited < 10000; waited += 100)
            {
                Thread.Sleep(100);
            }
            // Each argument arrives as its own "/name=value" line, and "/cache=/tmp/cef cache"
            // stays one argument despite the space. The osVersion value depends on the bitness of
            // the OS.
            Assert.Equal(new[]
            {
                "/member=jdoe", "/hash=h4sh", "/context=ctx", "/site=psa.example.com", "/dir=v4_6_release", "/company=acme",
                "/cache=/tmp/cef cache", "/ssl=true", "/locale=en-US", "/cwVersion=2025.1", "/cwLoginVersion=25.1.0.0",
                "/osVersion=" + (Environment.Is64BitOperatingSystem ? "x64" : "x86"), "/ssoSession=s3ssion",
                "/isTranslationActive=false", "/ssoAccessToken=t0ken",
            }, File.ReadAllLines(recorded));
        }

        [Fact]
        public void ClearIeCacheForSiteRemovesTheSitesEntries()
        {
            var cache = Path.GetTempFileName();
            File.WriteAllLines(cache, new[]
            {
                "http://some.site:8080/psa/login.aspx",
                "https://other.site/page.html",
                "file:///cache/some_site_8080/controls.js",
                "http://some.site/other-port.html",
                "http://some.site:8080/psa/images/logo.png",
            });
            // The variable is set for the whole test process.
            Environment.SetEnvironmentVariable("URLCACHE_FILE", cache);

#pragma warning disable 618
            // Warning 618 is suppressed because the method is marked obsolete.
            ClearCacheHelper.ClearIeCacheForSite("http://some.site:8080");
#pragma warning restore 618

            // Both URLs on the same host and port 8080 are removed, and so is the file URL whose
            // path joins host and port with underscores. The other host and the same host without
            // a port stay.
            Assert.Equal(new[] { "https://other.site/page.html", "http://some.site/other-port.html" }, File.ReadAllLines(cache));
        }
    }
}

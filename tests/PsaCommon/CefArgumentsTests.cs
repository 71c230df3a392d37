/*
 * Checks the command line that CefArguments builds from its properties. The tests cover the order
 * of the switches, which values are quoted, and which optional switches appear only when set. They
 * also check that the hash, SSO session and SSO access token are masked as * in the trace output,
 * while the real command line keeps them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using VelriRen.PSA.Common;
using Xunit;

namespace VelriRen.Tests.PsaCommon
{
    public class CefArgumentsTests
    {
        /// <summary>
        /// Fills every property the basic command line needs; each test then changes only the ones
        /// it examines.
        /// </summary>
        internal static CefArguments NewArguments()
        {
            return new CefArguments
            {
                Member = "jdoe",
                Hash = "h4sh",
                Context = "ctx",
                Site = "psa.example.com",
                Directory = "v4_6_release",
                Company = "acme",
                Cache = "/tmp/cef cache",
                IsSsl = true,
                Locale = "en-US",
                CwVersion = "2025.1",
                CwLoginVersion = "25.1.0.0",
                SsoSession = "s3ssion",
                SsoAccessToken = "t0ken",
            };
        }

        /// <summary>
        /// The osVersion switch is expected to follow the operating system's bitness, not the
        /// process's.
        /// </summary>
        static readonly string Os = Environment.Is64BitOperatingSystem ? "x64" : "x86";

        [Fact]
        public void CommandLineHoldsEveryPartInOrder()
        {
            // With debug mode and the .NET update flag unset, their slots stay empty, which leaves
            // two leading spaces and a double space after osVersion. Cache, the versions, the
            // session, the translation flag and the token are quoted; the rest are not.
            // isTranslationActive defaults to false.
            Assert.Equal("  /member=jdoe /hash=h4sh /context=ctx /site=psa.example.com /dir=v4_6_release /company=acme " +
                         "/cache=\"/tmp/cef cache\" /ssl=true /locale=en-US /cwVersion=\"2025.1\" " +
                         $"/cwLoginVersion=\"25.1.0.0\" /osVersion={Os}  /ssoSession=\"s3ssion\" " +
                         "/isTranslationActive=\"false\" /ssoAccessToken=\"t0ken\"",
                         NewArguments().getCommandLineParameterString());
        }

        [Fact]
        public void DebugAndDotNetPartsOnlyWhenSetAndSecretsRedactedInTheDebugOutput()
        {
            var arguments = NewArguments();
            arguments.IsDebugMode = true;
            arguments.DebugPort = "9222";
            arguments.IsDotNetUpdateAvailable = true;
            // Set as "True", the flag must show up lowercased as "true" on the command line.
            arguments.IsTranslationActive = "True";
            arguments.AdditionalArguments = new List<string> { "/extra=1" };
            var debugOutput = new StringWriter();
            var listener = new TextWriterTraceListener(debugOutput);
            // The listener captures whatever the method writes through Trace or Debug; it is
            // removed in finally so it doesn't stay attached for later tests.
            Trace.Listeners.Add(listener);
            string commandLine;
            try
            {
                commandLine = arguments.getCommandLineParameterString();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Debug switches come first, the .NET update switch sits between osVersion and
            // ssoSession, and AdditionalArguments are appended last.
            Assert.StartsWith("/external-devtools /debugport=9222 /member=jdoe /hash=h4sh ", commandLine);
            Assert.Contains($"/osVersion={Os} /dotNetUpdateAvailable=true /ssoSession=", commandLine);
            Assert.EndsWith("/isTranslationActive=\"true\" /ssoAccessToken=\"t0ken\" /extra=1", commandLine);
            var logged = debugOutput.ToString();
            // The logged copy masks the three secrets, quoting those that are quoted on the
            // command line, and the raw values must not appear anywhere in it.
            Assert.Contains("/hash=* /context=ctx", logged);
            Assert.Contains("/ssoSession=\"*\"", logged);
            Assert.Contains("/ssoAccessToken=\"*\"", logged);
            Assert.DoesNotContain("h4sh", logged);
            Assert.DoesNotContain("t0ken", logged);
        }
    }
}

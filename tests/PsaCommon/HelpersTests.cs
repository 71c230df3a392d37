/*
 * Checks small helpers from VelriRen.PSA.Common: the command-line parser's values, defaults and
 * validity, and the DoLater timer's single, repeated and cancelled runs. It also covers an
 * encryption round trip and the delivery of caught exceptions to the static GlobalExceptionHandler
 * event. Encryption is taken from the assembly referenced under the psacommon extern alias.
 */
extern alias psacommon;

using System;
using System.Threading;
using VelriRen.PSA.Common;
using Xunit;
using Encryption = psacommon::VelriRen.PSA.Common.Encryption;

namespace VelriRen.Tests.PsaCommon
{
    public class HelpersTests
    {
        [Fact]
        public void CommandLineParametersAreParsed()
        {
            // User name, company, site and path come back lowercased, while the password keeps its
            // case. /debug:9333 sets both Debug and DebugPort, and --minimized, which is not a
            // slash switch, is passed through untouched.
            var parser = new CommandLineParameterParser(new[]
            {
                "/username:JDoe", "/password:Secr3t", "/company:Acme", "/site:https://PSA.example.com:8443",
                "/autologin", "/debug:9333", "/trace", "/path:V4_6", "--minimized",
            });

            Assert.True(parser.ExistCommandLineParameters);
            Assert.True(parser.IsValidCommandLineParameters);
            Assert.Equal("jdoe", parser.UserName);
            Assert.Equal("Secr3t", parser.Password);
            Assert.Equal("acme", parser.CompanyName);
            Assert.Equal("https://psa.example.com:8443", parser.Site);
            Assert.True(parser.AutoLogin);
            Assert.True(parser.Debug);
            Assert.Equal("9333", parser.DebugPort);
            Assert.True(parser.Trace);
            Assert.Equal("v4_6", parser.Path);
            Assert.Equal(new[] { "--minimized" }, parser.PassthroughParameters);
            Assert.False(parser.HelpRequested);
        }

        [Fact]
        public void CommandLineHelpDefaultsAndInvalidParameters()
        {
            // /? asks for help, and /debug without a port falls back to 9876.
            var help = new CommandLineParameterParser(new[] { "/?", "/debug" });
            Assert.True(help.HelpRequested);
            Assert.Equal("9876", help.DebugPort);
            Assert.Contains("/username\tSpecifies the user name.", CommandLineParameterParser.HelpInfo);
            Assert.Contains("/autologin\tAutomatically login.", CommandLineParameterParser.HelpInfo);

            // An empty argument list counts as having no parameters and is not valid.
            var none = new CommandLineParameterParser(new string[0]);
            Assert.False(none.ExistCommandLineParameters);
            Assert.False(none.IsValidCommandLineParameters);
            // A plain argument such as "other" beside a valid switch makes the whole set invalid.
            Assert.False(new CommandLineParameterParser(new[] { "/path:psa", "other" }).IsValidCommandLineParameters);
        }

        [Fact]
        public void DoLaterRunsOnceRepeatsAndCancels()
        {
            var once = 0;
            // Cancel before Go does not stop the later Go, so this single run still fires once.
            var onceLater = new DoLater { HowLongFromNow = 30, Do = (sender, e) => Interlocked.Increment(ref once) };
            onceLater.Cancel();
            onceLater.Go();
            var repeated = 0;
            var repeatLater = new DoLater { HowLongFromNow = 30, Repeat = true, Do = (sender, e) => Interlocked.Increment(ref repeated) };
            repeatLater.Go();
            // Checked right after Go, before the 30 ms delay can elapse, so the run is not done
            // yet.
            Assert.False(onceLater.IsDone);

            // About 400 ms at a 30 ms interval gives some 13 runs; the range 3 to 20 allows for
            // timer jitter.
            Thread.Sleep(400);
            repeatLater.Cancel();
            var repeatedWhenCancelled = repeated;
            Thread.Sleep(200);

            Assert.Equal(1, once);
            Assert.True(onceLater.IsDone);
            Assert.InRange(repeatedWhenCancelled, 3, 20);
            // After Cancel, at most one more run may land, namely one already under way when
            // Cancel was called.
            Assert.InRange(repeated, repeatedWhenCancelled, repeatedWhenCancelled + 1);
            // Go without Do fails with a NullReferenceException carrying this message.
            Assert.Equal("Do must be specified!", Assert.Throws<NullReferenceException>(() => new DoLater().Go()).Message);
        }

        [Fact]
        public void RascEncryptionRoundTrip()
        {
            // A round trip with one instance: the cipher text must differ from the input and
            // decrypt back to it.
            var encryption = new Encryption();

            var encrypted = encryption.Encrypt("Password1!");

            Assert.NotEqual("Password1!", encrypted);
            Assert.Equal("Password1!", encryption.Decrypt(encrypted));
        }

        [Fact]
        public void CaughtUnhandledExceptionsReachTheSubscribers()
        {
            var error = new InvalidOperationException("lost connection");
            // Raising the event before anyone subscribes must not throw.
            GlobalExceptionHandler.OnCaughtUnhandledException(this, new CaughtUnhandledExceptionEventArgs(error));
            object reportedSender = null;
            Exception reported = null;
            CaughtUnhandledExceptionEventHandler handler = (sender, args) =>
            {
                reportedSender = sender;
                reported = args.Exception;
            };
            // The event is static, so the handler is removed in finally to keep it from hearing
            // later tests.
            GlobalExceptionHandler.CaughtUnhandledException += handler;
            try
            {
                GlobalExceptionHandler.OnCaughtUnhandledException(this, new CaughtUnhandledExceptionEventArgs(error));
            }
            finally
            {
                GlobalExceptionHandler.CaughtUnhandledException -= handler;
            }

            Assert.Same(this, reportedSender);
            Assert.Same(error, reported);
        }
    }
}

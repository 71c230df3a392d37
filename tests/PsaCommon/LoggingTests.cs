/*
 * Sends one entry through each logging wrapper and reads it back. LoginLogger's log4net setup
 * writes to the Application event log, and NLogWriter writes the event as JSON to the configured
 * NLog targets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NLog.Config;
using NLog.Targets;
using VelriRen.PSA.Common;
using Xunit;

namespace VelriRen.Tests.PsaCommon
{
    public class LoggingTests
    {
        [Fact]
        public void LoginLoggerWritesToTheEventLog()
        {
            // A fresh folder per run keeps the event log empty, so the entry read back below is
            // the only one.
            var eventLog = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N"))).FullName;
            // Mono keeps the event log's entries in this folder
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);

            LoginLogger.SetupLogger();
            log4net.LogManager.GetLogger("LoginForm").Info("member signed in");

            // The entry's message is the time, the logger name and the text, and an Info call
            // becomes an Information entry.
            var entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single();
            Assert.Matches(@"^\d\d:\d\d:\d\d: LoginForm - member signed in", entry.Message);
            Assert.Equal(EventLogEntryType.Information, entry.EntryType);
        }

        [Fact]
        public void NLogWriterLogsTheEventAsJson()
        {
            // An in-memory target replaces the NLog configuration so the rendered line can be read
            // back, with logger, level and message separated by pipes.
            var memory = new MemoryTarget { Layout = "${logger}|${level}|${message}" };
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(memory);
            NLog.LogManager.Configuration = configuration;

            NLogWriter.Log(NLog.LogLevel.Warn, "disk low", new IOException("disk full"));

            // Splitting into at most three parts keeps any pipe inside the JSON message in the
            // last part.
            var parts = memory.Logs.Single().Split(new[] { '|' }, 3);
            // The logger is named after NLogWriter's full type name.
            Assert.Equal("VelriRen.PSA.Common.NLogWriter", parts[0]);
            Assert.Equal("Warn", parts[1]);
            // The message is a JSON object whose Event holds the text, the level name, the error's
            // message and full type name, and a UTC time within a minute of now.
            var logged = JObject.Parse(parts[2])["Event"];
            Assert.Equal("disk low", (string)logged["Message"]);
            Assert.Equal("Warn", (string)logged["Type"]);
            Assert.Equal("disk full", (string)logged["Error"]["Message"]);
            Assert.Equal("System.IO.IOException", (string)logged["Error"]["Type"]);
            Assert.InRange((DateTime)logged["Date"], DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }
    }
}

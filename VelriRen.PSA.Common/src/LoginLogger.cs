#region

using System.Diagnostics;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

#endregion

namespace VelriRen.PSA.Common
{
    /// <summary>
    ///     Utilities for robust logging using Log4Net
    /// </summary>
    public class LoginLogger
    {
        private static PatternLayout layout;
        private static Hierarchy hierarchy;

        /// <summary>
        /// Each call adds another event log appender to the root, so calling it twice duplicates
        /// every entry.
        /// </summary>
        public static void SetupLogger()
        {
            hierarchy = (Hierarchy) LogManager.GetRepository();

            // Use the simplest text format available so that the logging code itself has relatively low overhead
            layout = new PatternLayout
                     {
                             ConversionPattern = "%date{hh:mm:ss}: %logger - %message%newline%exception" // Shorten date formatting because we output so much text (Default: yyyy-MM-dd HH:mm:ss,fff)
                     };
            // The pattern must be activated before the appender below takes this layout.
            layout.ActivateOptions();

            setupEventLogAppender();

            hierarchy.Root.Level = Level.Debug;
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Needs SetupLogger to have set hierarchy and layout first; called alone, hierarchy is
        /// null and this throws.
        /// </summary>
        public static void setupEventLogAppender()
        {
            var appender = new EventLogAppender
                           {
                                   Name = "EventLogAppender",
                                   Layout = layout
                           };
            appender.ActivateOptions();
            hierarchy.Root.AddAppender(appender);
        }
    }
}

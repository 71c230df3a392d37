/*
 * Carries a FileDownloadDetails value to FileDownloadEventHandler subscribers. The constructor
 * stores it, and the property stays settable afterward.
 */
#region

using System;

#endregion

namespace VelriRen.PSA.Common
{
    public delegate void FileDownloadEventHandler(object sender, FileDownloadEventArgs e);

    public class FileDownloadEventArgs : EventArgs
    {
        public FileDownloadEventArgs(FileDownloadDetails details)
        {
            Details = details;
        }

        public FileDownloadDetails Details { get; set; }
    }
}

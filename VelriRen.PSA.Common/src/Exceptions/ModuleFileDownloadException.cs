/*
 * An Exception subtype that takes only a message and adds nothing else.
 */
using System;

namespace VelriRen.PSA.Common.Exceptions
{
    public class ModuleFileDownloadException : Exception
    {
        public ModuleFileDownloadException(string message)
            : base(message)
        {
        }
    }
}

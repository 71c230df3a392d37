/*
 * Clears cached web data for a site or a member in two ways. ClearIeCacheForSite, marked obsolete,
 * walks the WinINet URL cache entry by entry through a reused unmanaged buffer. It deletes entries
 * whose URL contains the site address or its underscore form. ClearCefCacheForMemberAsync resolves
 * the member's browser cache folder through ClientConfig and deletes the files directly in it,
 * keeping the custom dictionary file and its ".backup" copy. If that bulk pass throws,
 * deleteFolderContents retries recursively, deleting file by file and folder by folder and logging
 * each failure instead of stopping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelriRen.PSA.Login.Common;

namespace VelriRen.PSA.Common
{
    public static class ClearCacheHelper
    {
        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr FindFirstUrlCacheGroup(int dwFlags, int dwFilter, IntPtr lpSearchCondition, int dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);

        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool FindNextUrlCacheGroup(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);

        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool DeleteUrlCacheGroup(long groupId, int dwFlags, IntPtr lpReserved);

        [DllImport("wininet", EntryPoint = "FindFirstUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr FindFirstUrlCacheEntry([MarshalAs(UnmanagedType.LPTStr)]string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet", EntryPoint = "FindNextUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

        /// <summary>
        /// Managed mirror of the ANSI cache entry header read out of the enumeration buffer. Only
        /// lpszSourceUrlName is used, and the field order must match the native layout.
        /// </summary>
        public struct InternetCacheEntryInfoA
        {
            public uint dwStructSize;
            public IntPtr lpszSourceUrlName;
            public IntPtr lpszLocalFileName;
            public uint CacheEntryType;
            public uint dwUseCount;
            public uint dwHitRate;
            public uint dwSizeLow;
            public uint dwSizeHigh;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
            public IntPtr lpHeaderInfo;
            public uint dwHeaderInfoSize;
            public IntPtr lpszFileExtension;
            public uint dwReserved;
            public uint dwExemptDelta;
        }

        [STAThread]
        [System.Obsolete("IE cache is no longer used by the desktop app, use ClearCefCacheForMember instead")]
        public static void ClearIeCacheForSite(string url)
        {
            if (url.StartsWith("http://"))
            {
                url = url.Replace("http://", "");
            }

            // Alternate form used for matching, e.g. "host.example:8080" becomes
            // "host_example_8080". An entry matches if its URL contains either form.
            var name = url.Replace(".", "_").Replace(":", "_");

            int entrySize = 0;

            // Called first with no buffer to learn, in entrySize, the size needed for the first
            // entry. Error 259 here means there is nothing to enumerate, and the method returns
            // without allocating.
            IntPtr enumHandle = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref entrySize);
            if (enumHandle == System.IntPtr.Zero && 259 == Marshal.GetLastWin32Error())
            {
                return;
            }

            int buffSize = entrySize;
            IntPtr entryPtr = Marshal.AllocHGlobal(buffSize);

            // The second call, with a buffer of that size, actually fetches the first entry and
            // the handle used for the rest of the walk.
            enumHandle = FindFirstUrlCacheEntry(null, entryPtr, ref entrySize);

            while (true)
            {
                var entry = (InternetCacheEntryInfoA)Marshal.PtrToStructure(entryPtr, typeof(InternetCacheEntryInfoA));
                // Reset before each FindNext call, which reads entrySize as the buffer capacity
                // and overwrites it with the size actually needed.
                entrySize = buffSize;

                var entryUrl = Marshal.PtrToStringAnsi(entry.lpszSourceUrlName);

                // Because of short-circuit order, DeleteUrlCacheEntry runs only for entries with a
                // non-null URL that contains one of the two forms.
                var deleted = entryUrl != null && (entryUrl.Contains(url) || entryUrl.Contains(name)) && DeleteUrlCacheEntry(entry.lpszSourceUrlName);

                // The walk advances only on passes where nothing was deleted.
                if (!deleted)
                {
                    deleted = FindNextUrlCacheEntry(enumHandle, entryPtr, ref entrySize);
                }

                // Error 259 is treated as the end of the enumeration and is the only break out of
                // the loop.
                if (!deleted && 259 == Marshal.GetLastWin32Error())
                {
                    //nothing left 
                    break;
                }

                // When the next entry does not fit, entrySize holds the size it needs. The buffer
                // is grown to that size and the same entry is fetched again.
                if (!deleted && entrySize > buffSize)
                {
                    buffSize = entrySize;
                    entryPtr = Marshal.ReAllocHGlobal(entryPtr, (IntPtr)buffSize);
                    FindNextUrlCacheEntry(enumHandle, entryPtr, ref entrySize);
                }
            }

            Marshal.FreeHGlobal(entryPtr);
        }

        public static async Task ClearCefCacheForMemberAsync(string memberId, string site, string psaDir, string companyName, string customDictionaryName)
        {
            // The folder comes from ClientConfig; if it does not exist, the method does nothing.
            var cefCache = await ClientConfig.GetCacheDirectoryAsync(memberId, site, psaDir, companyName);
            var cacheDir = new DirectoryInfo(cefCache);
            if (cacheDir.Exists)
            {
                try
                {
                    // This pass deletes only the files at the top level of the folder. Subfolders
                    // are left alone unless an exception sends control to deleteFolderContents.
                    var localFiles = Directory.GetFiles(cefCache).ToList();
                    foreach (var file in localFiles)
                    {
                        if (isCustomDictionary(file, customDictionaryName))
                        {
                            // keep the custom dictionary and its backup
                            continue;
                        }
                        File.Delete(file);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.WriteLine("Error when trying to delete cache folder, attempting to delete each file individually. Exception:"
                        + System.Environment.NewLine + e.Message);

                    // if that fails delete individual files
                    deleteFolderContents(cacheDir, customDictionaryName);
                }
            }
        }
        private static bool isCustomDictionary(string file, string customDictionaryName)
        {
            // Matches by suffix, so it works on both full paths and bare file names, and any file
            // whose name ends with the dictionary name is kept as well.
            return file.EndsWith(customDictionaryName) || file.EndsWith(customDictionaryName + ".backup");
        }

        private static void deleteFolderContents(System.IO.DirectoryInfo folder, string customDictionaryName)
        {
            foreach (System.IO.FileInfo file in folder.GetFiles())
            {
                if (isCustomDictionary(file.Name, customDictionaryName))
                {
                    // keep the custom dictionary and its backup
                    continue;
                }
                try
                {
                    file.Delete();
                }
                catch (System.Exception e)
                {
                    Debug.WriteLine("Exception deleting file " + file.FullName + ".\n"
                        + e.Message);
                }
            }
            foreach (DirectoryInfo subfolder in folder.GetDirectories())
            {
                try
                {
                    // Empties the subfolder first so that a locked file fails on its own and is
                    // logged, then removes the subfolder with whatever is left in it. A failure
                    // here skips only that subfolder.
                    deleteFolderContents(subfolder, customDictionaryName);
                    subfolder.Delete(true);
                }
                catch (System.Exception e)
                {

                    Debug.WriteLine("Exception deleting folder " + subfolder.FullName + ".\n"
                        + e.Message);
                }
            }
        }
    }
}

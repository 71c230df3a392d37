/*
 * Loads an XML dependency description, either fetched from a login web service for a company or
 * passed in as a string, and answers which files a module screen needs. GetFiles first pulls in
 * every named file list the module includes, then adds the screen's own entries, collecting them
 * in one table keyed by source path so the first entry for a path wins. The version check reads
 * the latestlogin element and compares it part by part against the running version and a
 * show-version number.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using VelriRen.PSA.Login.Common;
using VelriRen.PSA.Domain.Shared.Login;

namespace VelriRen.PSA.Common
{
    public class ModuleFiles
    {
        private readonly string dir;
        private readonly string companyName;
        private readonly XmlDocument moduleFiles;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dir">Base directory of the launcher</param>
        public ModuleFiles(string site, string dir, string companyName)
        {
            this.dir = dir;
            this.companyName = companyName;

            this.moduleFiles = new XmlDocument();
            using (var obj = new com.velriren.hal.Login_IO())
            {
                // The service address is the configured protocol prefix, then the site with any
                // ":8888" removed, then the fixed login service path; e.g. site "host:8888" gives
                // prefix + "host/login/login_io.asmx".
                obj.Url = $"{WebServiceCommunication.GetProtocolName()}{site.Replace(":8888", "")}/login/login_io.asmx";
                moduleFiles.LoadXml(obj.GetModuleFilesXml(companyName));
            }
        }

        /// <summary>
        /// Builds the reader from XML text already in hand, skipping the web service; dir and
        /// companyName stay null on this path.
        /// </summary>
        public ModuleFiles(string xml)
        {
            moduleFiles = new XmlDocument();
            moduleFiles.LoadXml(xml);
        }

        /// <summary>
        /// Adds the src to filelist
        /// </summary>
        /// <param name="dependencyNode">Contains the src</param>
        /// <param name="files">The files list</param>
        private static void addFile(XmlNode dependencyNode, IDictionary files)
        {
            // Each dependency node needs src, type and timestamp attributes; a missing one throws,
            // type is matched to FileTypeInfo ignoring case, and timestamp must parse as a date.
            string src = dependencyNode.Attributes["src"].Value;
            FileTypeInfo type = (FileTypeInfo)Enum.Parse(typeof(FileTypeInfo), dependencyNode.Attributes["type"].Value, true);
            DateTime timestamp = DateTime.Parse(dependencyNode.Attributes["timestamp"].Value);
            // Keyed by src, so the first occurrence of a path is kept and later duplicates, even
            // with newer timestamps, are dropped.
            if (!files.Contains(src))
            {
                files.Add(src, new FileInfo(src, type, timestamp));
            }
        }

        /// <summary>
        /// Processes the include dependency
        /// </summary>
        /// <param name="includeNode">contains the name attribute</param>
        /// <param name="files">the files list</param>
        private void processInclude(XmlNode includeNode, IDictionary files)
        {
            string xpath = $"/dependencies/filelist[@name='{includeNode.Attributes["name"].Value}']";
            // The included list must exist, since a missing name gives a null node and reading its
            // children throws; every child of the list is taken as a file entry.
            XmlNode filelist = moduleFiles.SelectSingleNode(xpath);
            XmlNodeList filelistDependencies = filelist.ChildNodes;
            foreach (XmlNode filelistDependency in filelistDependencies)
            {
                addFile(filelistDependency, files);
            }
        }

        /// <summary>
        /// Gets the files required to load the module
        /// </summary>
        /// <returns>The filepaths</returns>
        public ICollection<FileInfo> GetFiles(string module, string screen)
        {
            XmlNode moduleNode = moduleFiles.SelectSingleNode($"/dependencies/module[@name = '{module}']");

            Hashtable files = new Hashtable();
            // Only include children are resolved here; the screen elements under the module are
            // handled below.
            foreach (XmlNode dependencyNode in moduleNode.ChildNodes)
            {
                if (dependencyNode.Name == "include")
                {
                    processInclude(dependencyNode, files);
                }
            }
            // Screen entries are added after the includes, so a path listed both in an included
            // list and on the screen keeps the included entry; module and screen must both exist
            // or a null node throws.
            XmlNode screenNode = moduleNode.SelectSingleNode($"./screen[@name='{screen}']");
            XmlNodeList screenDependencies = screenNode.ChildNodes;

            foreach (XmlNode dependencyNode in screenDependencies)
            {
                addFile(dependencyNode, files);
            }

            // The result follows Hashtable order, not the order of the XML.
            return files.Cast<DictionaryEntry>().Select(entry => (FileInfo)entry.Value).ToList();
        }

        public string GetLatestLoginVersionNumber()
        {
            var node = this.moduleFiles.SelectSingleNode("//latestlogin");
            return node == null ? null : node.Attributes["version"].Value;
        }

        public bool IsLoginVersionUpdateAvailable(Version currentVersion)
        {
            string latestLoginVersionNumber = this.GetLatestLoginVersionNumber();
            string loginShowVersion = LoginVersion.ShowVersionNumber;
            if (latestLoginVersionNumber == null || currentVersion == null)
                return false;

            bool latestVersionCheck = this.CompareVersions(currentVersion, latestLoginVersionNumber);
            bool showVersionNumberCheck = CompareVersions(currentVersion, loginShowVersion);


            // An update counts only when both the latest login version and the show version are
            // newer than the running one.
            if (latestVersionCheck && showVersionNumberCheck)
                return true;

            return false;
        }

        public bool CompareVersions(Version currentVersion, String checkVersion)
        {
            var currentVersions = currentVersion.ToString().Split('.');
            var checkVersions = checkVersion.Split('.');
            if (currentVersions.Length != checkVersions.Length)
                return true;
            for (var i = 0; i < currentVersions.Length; i++)
            {
                int checkInt;
                int currentInt;
                // A part that fails to parse counts as 0, so "1.x" compares like "1.0".
                int.TryParse(checkVersions[i], out checkInt);
                int.TryParse(currentVersions[i], out currentInt);
                if (checkInt == currentInt)
                {
                    continue;
                }
                else if (checkInt < currentInt)
                {
                    return false;
                }
                else if (checkInt > currentInt)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

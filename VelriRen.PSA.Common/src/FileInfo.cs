/*
 * Value type holding one required file's source path, its parsed file type and its timestamp, as
 * built by the module dependency reader.
 */
namespace VelriRen.PSA.Common
{
    public struct FileInfo
    {
        public string FileName;
        public FileTypeInfo FileType;
        public System.DateTime LastModifiedDate;

        public FileInfo(string fileName, FileTypeInfo fileType, System.DateTime lastModifiedDate)
        {
            this.FileName = fileName;
            this.FileType = fileType;
            this.LastModifiedDate = lastModifiedDate;
        }
    }
}

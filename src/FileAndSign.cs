/*
 * Holds one file's path and signing outcome; name, extension and signer type are derived from
 * FilePath.
 */
using System.IO;

namespace SignerLib
{
    public class FileAndSign
    {
        public string FilePath { set; get; } // Fullname
        public string FileName => Path.GetFileName(FilePath); // Filename.ext
        public string FailureReason { set; get; } // If status failed
        public SignStatus Status;

        private string _ext;
        /// <summary>
        /// Cached on first read, so a later FilePath change leaves the extension unchanged.
        /// </summary>
        public string FileExtension => _ext ?? (_ext = Path.GetExtension(FilePath)); // .ext
        public SignerType SignerType => Utils.GetSignerType(FileExtension); // Our local enum
    }
}

// Stand-in for System.Net.FtpClient, the FTP client library that part 041 and the migration base use (not served by
// any registry): its FtpClient and FtpListItem with the members called, handing the work to the served FluentFTP.
using System.IO;
using System.Linq;

namespace System.Net.FtpClient
{
    /// <summary>A file or folder of a listing.</summary>
    public class FtpListItem
    {
        public string Name { get; set; }
    }

    /// <summary>An FTP connection to Host with Credentials.</summary>
    public class FtpClient : IDisposable
    {
        private readonly FluentFTP.FtpClient _Cliente = new FluentFTP.FtpClient();

        public string Host { get { return _Cliente.Host; } set { _Cliente.Host = value; } }

        public NetworkCredential Credentials { get { return _Cliente.Credentials; } set { _Cliente.Credentials = value; } }

        public void Connect() { _Cliente.Connect(); }

        /// <summary>The working folder's entries.</summary>
        public FtpListItem[] GetListing() { return _Cliente.GetListing().Select(i => new FtpListItem { Name = i.Name }).ToArray(); }

        public Stream OpenRead(string path) { return _Cliente.OpenRead(path); }

        /// <summary>A stream that writes the file; closing it ends the upload.</summary>
        public Stream OpenWrite(string path) { return _Cliente.OpenWrite(path); }

        public void Rename(string path, string dest) { _Cliente.Rename(path, dest); }

        public void DeleteFile(string path) { _Cliente.DeleteFile(path); }

        public void Dispose() { _Cliente.Dispose(); }
    }
}

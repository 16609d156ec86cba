using System;
using System.IO;

namespace LANTorrent.Tests
{
    /// <summary>A folder under the temp path that the test removes when it is done.</summary>
    internal sealed class TempFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "lt-" + Guid.NewGuid().ToString("N"));

        public TempFolder() { Directory.CreateDirectory(Root); }

        /// <summary>The folder's path below the root, created.</summary>
        public string Dir(params string[] parts)
        {
            string path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes a file below the root, creating its folders, and gives its path.</summary>
        public string File(string relativePath, string content = "x")
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The root as Windows writes a share: \\tmp\lt-...</summary>
        public string Unc(string path) { return "\\\\" + path.TrimStart('/').Replace('/', '\\'); }

        public void Dispose() { Directory.Delete(Root, true); }
    }
}

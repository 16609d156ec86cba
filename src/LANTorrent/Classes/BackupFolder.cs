using System;
using System.IO;

namespace LANTorrent.Classes
{
    /// <summary>
    /// One backup: a folder under the backup location.
    /// </summary>
    public class BackupFolder
    {
        public BackupFolder(DirectoryInfo folder)
        {
            FolderPath = folder.FullName;
            DateCreated = folder.CreationTime;
        }
        public int RowId { get; set; }
        public string FolderPath { get; private set; }
        public DateTime DateCreated { get; private set; }
    }
}

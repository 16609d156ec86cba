using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;

namespace GalbeFen.Common
{
    /// <summary>
    /// File and folder helpers: copying, attributes, permissions and mapped-drive resolution.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// Gets the remote name behind a local drive name such as "W:"; length is the buffer size
        /// in characters and is updated on return.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName, 
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);


        /// <summary>
        /// Returns a timestamp string that can be used as part of a file name.
        /// </summary>
        public static string TimeStamp {
            get {
                // Uses a 24-hour clock, so names sort in time order, e.g. 20240131_154502; two
                // calls in the same second give the same stamp.
                string ts = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                return ts;
            }
        }

        /// <summary>
        /// Deletes a file if it exists.
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteIfExists(string filePath) {
            if (File.Exists(filePath)) {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Method that appends a timestamp to a file name
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetBackupFileName(string filePath) {
            string backupFileName = null;
            string directoryName = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string ext = Path.GetExtension(filePath);
            string timeStamp = FileUtil.TimeStamp;

            // For example, C:\data\a.txt becomes C:\data\a_20240131_154502.txt.
            backupFileName = fileName + "_" + timeStamp + ext;

            if(!string.IsNullOrEmpty(directoryName)) {
                backupFileName = Path.Combine(directoryName, backupFileName);
            }

            return backupFileName;
        }

        /// <summary>
        /// Returns the file size as a formatted string (e.g. 123.2 Mb)
        /// </summary>
        /// <param name="fileSizeInBytes"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public static string GetFormattedFileSize(
            double fileSizeInBytes,
            int decimalPlaces) {

            string[] sizes = { "B", "Kb", "Mb", "Gb", "Tb" };
            double len = fileSizeInBytes;
            int order = 0;

            // Divides by 1024 until the value is below 1024 or the largest unit, Tb, is reached;
            // e.g. 1536 gives 1.5 Kb.
            while (len >= 1024 && order + 1 < sizes.Length) {
                order++;
                len = len / 1024;
            }

            string result = null;
            if (decimalPlaces > 0) {
                string decimalPrecision = "";
                for (int i = 0; i < decimalPlaces; i++) {
                    decimalPrecision += "0";
                }
                // With two places, 1536 bytes formats as "1.50 Kb"; the zeros force a fixed number
                // of digits.
                result = String.Format("{0:0." + decimalPrecision + "} {1}", len, sizes[order]);
            } else {
                // Zero or negative decimalPlaces rounds to a whole number, e.g. 1536 gives "2 Kb".
                result = String.Format("{0:0} {1}", len, sizes[order]);
            }
            return result;
        }

        /// <summary>
        /// Sets access control on a file so that Everyone has FullControl.
        /// </summary>
        /// <param name="filePath"></param>
        public static void GiveEveryoneFullControl(string filePath) {
            // "Everyone" is resolved by name, so it depends on the system language.
            FileSystemAccessRule accessRule = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow);

            // Only the access rules are read and written back: the audit rules would need the
            // security privilege, which a normal user does not hold.
            FileSecurity fs = new FileSecurity(filePath, AccessControlSections.Access);
            // SetAccessRule replaces any existing allow rule for Everyone instead of adding a
            // second one.
            fs.SetAccessRule(accessRule);

            File.SetAccessControl(filePath, fs);
        }

        /// <summary>
        /// Tries to give everyone full control of the file. Returns TRUE if the operation succeeds; otherwise, it returns false.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool TryGiveEveryoneFullControl(string filePath) {
            bool success = true;

            try {
                GiveEveryoneFullControl(filePath);
            } catch {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns TRUE if the file is an image.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsImage(string fileName) {
            bool isImage = true;

            try {
                System.Drawing.Image img;
                // FromFile throws OutOfMemoryException for data it cannot decode as an image; a
                // missing file throws FileNotFoundException, which is not caught here.
                img = System.Drawing.Image.FromFile(fileName);
                img.Dispose();
                img = null;
            } catch (OutOfMemoryException) {
                isImage = false;
            }

            return isImage;
        }

        /// <summary>
        /// Gets the UNC path from a originalPath (e.g. gets \\\\server\\Volume1\\Catalog from W:\Catalog)
        /// </summary>
        /// <param name="originalPath"></param>
        /// <returns></returns>
        public static string GetUNCPath(string originalPath) {
            // The size is measured in characters and is passed by reference.
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;

            // look for the {LETTER}:\ pattern
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                char c = originalPath[0];
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                {
                    // The return code is ignored; an empty buffer is treated as "not a mapped
                    // drive".
                    WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                    if (sb.Length > 0)
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(originalPath);
                        // Keeps the path after the root, e.g. W:\Catalog gives "Catalog", which is
                        // then joined to the remote share name.
                        string unc = System.IO.Path.GetFullPath(originalPath).Substring(System.IO.Path.GetPathRoot(originalPath).Length);
                        unc = Path.Combine(sb.ToString().TrimEnd(), unc);

                        return unc;
                    }
                }
            }
            // Paths that are not letter drives, or are not mapped, come back unchanged.
            return originalPath;
        }

        /// <summary>
        /// Recursive subdirectory copy. If a file exists and is read-only, then the read-only flag will be temporarily removed.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <param name="copySubDirs"></param>
        /// <param name="overwrite"></param>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwrite) {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            // Runs before the Exists check, so a missing source throws from GetDirectories instead
            // of the message below.
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            bool fileReadOnlyFlagTouched = false;
            FileInfo[] files = dir.GetFiles();
            string destFilePath = null;
            foreach (FileInfo file in files) {
                fileReadOnlyFlagTouched = false;
                destFilePath = Path.Combine(destDirName, file.Name);

                // if the destination file exists and is read-only, temporarily remove the read-only flag
                // that way copy will work. the flag will be reset when it is done
                if (overwrite && File.Exists(destFilePath) && IsReadOnly(destFilePath)) {
                    fileReadOnlyFlagTouched = true;
                    RemoveReadOnlyAttribute(destFilePath);
                }

                file.CopyTo(destFilePath, overwrite);

                if (fileReadOnlyFlagTouched) {
                    // Puts back the read-only flag that was cleared before the copy.
                    SetReadOnlyAttribute(destFilePath);
                }
            }

            // If copying subdirectories, copy them and their contents to new location. 
            string destSubDirPath = null;
            if (copySubDirs) {
                foreach (DirectoryInfo subdir in dirs) {
                    destSubDirPath = Path.Combine(destDirName, subdir.Name);
                    // Each subfolder is copied into a folder of the same name under the
                    // destination.
                    DirectoryCopy(subdir.FullName, destSubDirPath, copySubDirs, overwrite);
                }
            }
        }

        /// <summary>
        /// Recursive subdirectory copy that allows certain files (by filename) to be excluded.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <param name="copySubDirs"></param>
        /// <param name="filesToExclude"></param>
        /// <param name="overwrite"></param>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, List<string> filesToExclude, bool overwrite) {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            bool fileReadOnlyFlagTouched = false;
            FileInfo[] files = dir.GetFiles();
            string destFilePath = null;
            foreach (FileInfo file in files) {
                // Names are matched exactly and case-sensitively against the file name only, at
                // every level of the recursion; a null list throws.
                if (!filesToExclude.Contains(file.Name)) {
                    fileReadOnlyFlagTouched = false;
                    destFilePath = Path.Combine(destDirName, file.Name);

                    // if the destination file exists and is read-only, temporarily remove the read-only flag
                    // that way copy will work. the flag will be reset when it is done
                    if (overwrite && File.Exists(destFilePath) && IsReadOnly(destFilePath)) {
                        fileReadOnlyFlagTouched = true;
                        RemoveReadOnlyAttribute(destFilePath);
                    }

                    file.CopyTo(destFilePath, overwrite);

                    if (fileReadOnlyFlagTouched) {
                        SetReadOnlyAttribute(destFilePath);
                    }
                }
            }

            // If copying subdirectories, copy them and their contents to new location. 
            string destSubDirPath = null;
            if (copySubDirs) {
                foreach (DirectoryInfo subdir in dirs) {
                    destSubDirPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, destSubDirPath, copySubDirs, filesToExclude, overwrite);
                }
            }
        }

        /// <summary>
        /// Method that can determine if an UNC network drive is accessible or not.
        /// </summary>
        /// <param name="path"></param>
        public static bool UNCDriveIsOnline(string path) {
            bool isOnline = false;
            bool isUNCDrive = false;

            // Throws when path is shorter than two characters.
            isUNCDrive = path.Substring(0, 2) == "\\\\";

            try {
                string uncPath = GetUNCPath(path);

                if (isUNCDrive) {
                    // determine if the drive is accessible - can't test connection via the server name because
                    // it might be using the mapped drive path, so the only way is to attempt to write to a file
                    // whose name is new, so that no file already in the share is overwritten
                    string testFile = Path.Combine(uncPath, Guid.NewGuid().ToString("N") + ".txt");
                    try {
                        // The only sure check is to actually write a file, because a reachable
                        // server name does not prove the share is writable.
                        File.WriteAllText(testFile, "1");
                        if (File.Exists(testFile)) {
                            isOnline = true;
                            File.Delete(testFile);
                        }
                    } catch {
                        isOnline = false;
                    }
                } else {
                    // chk path to see if the drive is accessible by testing if the drive name exists
                    string originalDriveLetter = Path.GetPathRoot(path);
                    originalDriveLetter = originalDriveLetter.Substring(0, 2); // get rid of the "\"
                    // check all the mapped network drives
                    List<WMIUtils.MappedLogicaDisk> mappedDrives = WMIUtils.GetLogicalDisks(Environment.MachineName);
                    if (mappedDrives.Count > 0) {
                        foreach (WMIUtils.MappedLogicaDisk drive in mappedDrives) {
                            // A match on either the drive letter or the resolved UNC path counts.
                            if (drive.Name == originalDriveLetter || drive.ProviderName == uncPath) {
                                isOnline = drive.IsAccessible;
                                break;
                            }
                        }
                    }
                }
            } catch { }

            // Every exception gives false.
            return isOnline;
        }

        /// <summary>
        /// Removes the read-only attribute from a file.
        /// </summary>
        /// <param name="filePath"></param>
        public static void RemoveReadOnlyAttribute(string filePath) {
            FileInfo fi = new FileInfo(filePath);

            if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
            }
        }

        /// <summary>
        /// Sets the read-only attribute on a file.
        /// </summary>
        /// <param name="filePath"></param>
        public static void SetReadOnlyAttribute(string filePath) {
            FileInfo fi = new FileInfo(filePath);

            if ((fi.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly) {
                fi.Attributes = fi.Attributes | FileAttributes.ReadOnly;
            }
        }

        /// <summary>
        /// Removes the hidden attribute.
        /// </summary>
        /// <param name="filePath"></param>
        public static void RemoveHiddenAttribute(string filePath) {
            FileInfo fi = new FileInfo(filePath);
            if ((fi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                fi.Attributes = fi.Attributes & ~FileAttributes.Hidden;
            }
        }
        
        /// <summary>
        /// Checks if a file is marked with the read-only attribute.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsReadOnly(string file) {
            bool result = false;

            FileInfo f = new FileInfo(file);
            // Reading Attributes on a missing file throws FileNotFoundException.
            result = (f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

            return result;
        }
    }
}

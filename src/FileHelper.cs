using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace VelviVex
{
    /// <summary>
    /// Various helper methods for handling files and folder.
    /// </summary>
    public class FileHelper
    {
        #region Extra properties

        #endregion

        #region Utility methods

        /// <summary>
        /// Get the full path of the folder in which documents are to go.
        /// </summary>
        /// <param name="common">When true, return a folder available to all users.</param>
        /// <returns>Folder's full path.</returns>
        public static string GetDataFolder(bool common)
        {
            // Starts from the all-users folder and swaps in the per-user roaming folder only when
            // common is false.
            string rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!common)
            {
                rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            string company = "Lorrovik";
            // The product part is the name of the folder holding the executing assembly, so
            // C:\Apps\Tool\x.exe gives "Tool".
            string product = Path.GetFileName(
                                  Path.GetDirectoryName(
                                         Assembly.GetExecutingAssembly().Location));

            string dataFolder = Path.Combine(rootFolder, Path.Combine(company, product));

            return dataFolder;
        }

        /// <summary>
        /// Create a folder with a name the same as or derived from the given path.
        /// </summary>
        /// <param name="preferredPath">The preferred name for the folder: this may
        /// trigger the use of a slightly modified name for the new folder; however,
        /// this is guaranteed not to trigger an exception or leave the file system in
        /// an inconsistent state.</param>
        /// <returns>The name of the unique folder created; this will be the full path of
        /// the folder, correspond to preferredPath when it wasn't too long and was unique
        /// in the parent folder, but may be shorted and/or have something appended in
        /// other cases.</returns>
        /// <exception cref="ArgumentNullException">
        /// preferredPath cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// preferredPath cannot be empty.</exception>
        /// <exception cref="ArgumentException">
        /// A unique, valid path could not be formed -- the preferred path's length was too,
        /// or the parent path is too long.</exception>
        /// <exception cref="Exception">
        /// A unique file name could not be found; this is unexpected.</exception>
        public static string CreateUniqueFolderPath(string preferredPath)
        {
            // Public entry points start the call depth at 1 and each inner helper adds one as it
            // passes the value down.
            int libCallDepth = 1;
            return (CreateUniqueFolderPath(preferredPath, libCallDepth));
        }

        /// <summary>
        /// Create a unique file path.
        /// </summary>
        /// <param name="preferredPath">The file path whose folder path should be the pareferred path and
        /// whose folder's uniqueness should be pursued.</param>
        /// <returns>A unique path based on the given path and naming convention.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the given path is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the given path is empty. The method
        /// does not throw this exception for a path ending in a slash, having no file name.</exception>
        public static string CreateUniqueFilePath(string preferredPath)
        {
            int libCallDepth = 1;
            if (preferredPath == null)
            {
                throw new ArgumentNullException("filePath", "Failed to make unique file path; please provide a non-null path for the file");
            }
            if (preferredPath.Trim().Length == 0)
            {
                throw new ArgumentOutOfRangeException("filePath", "Failed to make unique file path; please provide a non-empty path for the file");
            }
            // A path longer than the folder limit (247) is cut to that limit only when a backslash
            // appears at or after index 246, so the cut lands in a folder part rather than in the
            // file name.
            if ((preferredPath.Length > MaxFolderPathLen) && (preferredPath.IndexOf(@"\", (MaxFolderPathLen - 1)) >= 0))
            {
                preferredPath = preferredPath.Substring(0, MaxFolderPathLen);
            }
            // The overall cap is 260, so a longer path is cut to 259 characters.
            if (preferredPath.Length > MaxFilePathLen)
            {
                preferredPath = preferredPath.Substring(0, (MaxFilePathLen - 1));
            }
            // Folder and file name are split and trimmed here, so spaces around a separator do not
            // end up in the new path.
            string folderPath = Path.GetDirectoryName(preferredPath).Trim();
            // A plain file name has no folder part, so the file goes in the current folder.
            if (folderPath.Length == 0)
            {
                folderPath = ".";
            }
            string fileName = Path.GetFileName(preferredPath).Trim();
            return (CreateUniqueFilePath(folderPath, fileName, libCallDepth));
        }

        /// <summary>
        /// Make a file path for a file within a specified folder, trimming the
        /// file name as much as possible, but after that the folder path, to
        /// help it fit within the file.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string CreateUniqueFilePath(string folderPath, string fileName)
        {
            int libCallDepth = 1;
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath", "Failed to make unique file path; please provide a non-null folder path");
            }
            if (folderPath.Trim().Length == 0)
            {
                throw new ArgumentOutOfRangeException("folderPath", "Failed to make unique file path; please provide a non-empty folder path");
            }
            if (fileName == null)
            {
                throw new ArgumentNullException("folderPath", "Failed to make unique file path; please provide a non-null file name");
            }
            // The null case is already handled above, so this only rejects a name that is blank
            // after trimming.
            if ((fileName == null) || (fileName.Trim().Length == 0))
            {
                throw new ArgumentOutOfRangeException("folderPath", "Failed to make unique file path; please provide a non-empty file name");
            }
            return (CreateUniqueFilePath(folderPath, fileName, libCallDepth));
        }

        /// <summary>
        /// Get a file name that's the same except for any characters that are illegal in Windows
        /// file names.
        /// </summary>
        /// <param name="candidateName">Input name to test.</param>
        /// <returns>File name based on the input name, but without any illegal characters.</returns>
        public static string GetValidFileName(string candidateName)
        {
            StringBuilder nameBuilder = new StringBuilder(candidateName);
            char[] illegalChars = Path.GetInvalidFileNameChars();
            // The search runs over the original string, and each replacement swaps one character
            // for one, so the positions stay valid in the builder.
            int illegalPosition = candidateName.IndexOfAny(illegalChars, 0);
            while (illegalPosition >= 0)
            {
                nameBuilder[illegalPosition] = InvalidCharSubstitute;
                illegalPosition = candidateName.IndexOfAny(illegalChars, illegalPosition + 1);
            }

            return (nameBuilder.ToString());
        }

        /// <summary>
        /// Get a path that's the same except for any components that are illegal in Windows
        /// paths.
        /// </summary>
        /// <param name="candidatePath">Input path to test.</param>
        /// <returns>Path based on the input path, but without any illegal path components.</returns>
        public static string GetValidPath(string candidatePath)
        {
            StringBuilder pathBuilder = new StringBuilder(candidatePath);
            // The invalid file-name set includes both directory separators and the drive's colon,
            // which are skipped below, so a path keeps its drive and folder structure while other
            // invalid characters become '_'.
            char[] illegalChars = Path.GetInvalidFileNameChars();
            int illegalPosition = candidatePath.IndexOfAny(illegalChars, 0);
            while (illegalPosition >= 0)
            {
                char illegalChar = candidatePath[illegalPosition];
                if ((illegalChar != Path.DirectorySeparatorChar) && (illegalChar != Path.AltDirectorySeparatorChar) &&
                    ((illegalChar != Path.VolumeSeparatorChar) || (illegalPosition != 1)))
                {
                    pathBuilder[illegalPosition] = InvalidCharSubstitute;
                }
                illegalPosition = candidatePath.IndexOfAny(illegalChars, illegalPosition + 1);
            }

            return (pathBuilder.ToString());
        }

        /// <summary>
        /// Get a file path that's relative to an enclosing folder's path.
        /// </summary>
        /// <param name="filePath">Full file path (but need not be absolutely full,
        /// for instance .\.\file.ext is accepted).</param>
        /// <param name="folderPath">Enclosing folder's path, which can be absolute or
        /// folder-relative.</param>
        /// <returns>File path, relative to the preceding folder (without a preceding slash),
        /// or the original file path if the folder isn't an enclosing folder.</returns>
        /// <exception cref="ArgumentException">Could be thrown for several reasons:
        /// <list type="number">
        /// <item>Empty file path</item>
        /// <item>File path with no file in it</item>
        /// <item>File path exceeding a maximum already exceeded</item>
        /// <item>Empty folder path</item>
        /// <item>Folder path exceeding a maximum already exceeded</item>
        /// </list>
        /// </exception>
        public static string GetRelativePath(string filePath, string folderPath)
        {
            // A path ending in a separator has no file name, so it is rejected here as well as
            // null.
            if ((filePath == null) || (Path.GetFileName(filePath) == string.Empty))
            {
                throw new ArgumentException("Please provide a file path", "filePath");
            }
            if (filePath.Length > MaxFilePathLen)
            {
                throw new ArgumentException("The length of the file's path exceeds the maximum allowed", "filePath");
            }
            if ((folderPath == null) || (folderPath.Trim().Length == 0))
            {
                throw new ArgumentNullException("folderPath", "Please provide a folder path.");
            }
            if (folderPath.Length > MaxFolderPathLen)
            {
                throw new ArgumentException("The length of the folder's path exceeds the maximum allowed", "filePath");
            }

            // Both paths are made absolute first, so inputs such as .\.\file.ext compare against
            // the same form.
            filePath = Path.GetFullPath(filePath);
            // Only the folder is lowered; the StartsWith checks lower the file path at each test,
            // so the returned relative part keeps the file's own casing.
            folderPath = Path.GetFullPath(folderPath).ToLower(); // turn .\ etc into C:\ etc
            string relativePath;
            // A root such as "c:\" already ends with a separator and is matched directly, without
            // climbing.
            if (IsRootFolder(folderPath))
            {
                relativePath = RootRelativePath(filePath, folderPath, string.Empty);
            }
            else
            {
                // For "c:\a\b\", GetDirectoryName yields "c:\a\b", dropping the trailing separator
                // before the prefix test.
                if (EndsWithDirectorySeparator(folderPath))
                {
                    relativePath = RelativeFilePath(filePath, Path.GetDirectoryName(folderPath), "");
                }
                else
                {
                    relativePath = RelativeFilePath(filePath, folderPath, "");
                }
            }
            return (relativePath);
        }

        /// <summary>
        /// Try to delete files having given search pattern within a given folder.
        /// </summary>
        /// <param name="folderPath">Path in which to search for files to delete.</param>
        /// <param name="searchPattern">Search pattern like *.txt.</param>
        /// <param name="searchSubFolders">When true, match search pattern within searchable sub-folders.</param>
        /// <returns>True when all matching files were deleted, false when at least one wasn't.</returns>
        public static bool DeleteFiles(string folderPath, string searchPattern, bool searchSubFolders)
        {
            int libCallDepth = 1;

            // Sub-folders are searched only when asked; otherwise only the top folder's files
            // match.
            SearchOption searchDepth = (searchSubFolders) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            if (!Directory.Exists(folderPath))
            {
                // A missing folder means no matching file failed to delete, so this counts as
                // success.
                return (true); // none was not deleted
            }

            bool deleteOK = true;
           foreach (string matchingFile in Directory.GetFiles(folderPath, searchPattern, searchDepth))
            {
                // &= keeps deleting after a failure, so every match is tried and one failure makes
                // the result false.
                deleteOK &= FileHelper.DeleteFile(matchingFile, libCallDepth);
            }

            return (deleteOK);
        }

        /// <summary>
        /// Try to delete a file at a given path.
        /// </summary>
        /// <param name="filePath">Path of the file to be deleted.</param>
        /// <returns>True when the file was deleted, otherwise false.</returns>
        public static bool DeleteFile(string filePath)
        {
            int libCallDepth = 1;
            return (DeleteFile(filePath, libCallDepth));
        }

        /// <summary>
        /// Check to see if a file has particular attributes.
        /// </summary>
        /// <param name="filePath">Full path to a file to be checked.</param>
        /// <param name="attributes">Attributes to check for.</param>
        /// <returns>True when the file at filePath has all of the specified attributes.</returns>
        public static bool HasAttributes(string filePath, FileAttributes attributes)
        {
            // This is true only when every requested bit is set; for example ReadOnly|Hidden needs
            // both.
            return (HasAttribute(new FileInfo(filePath), attributes));
        }

        /// <summary>
        /// Check to see if a file has any of the indicated attributes.
        /// </summary>
        /// <param name="filePath">Path of the file to be checked.</param>
        /// <param name="attributes">List of attributes to look for.</param>
        /// <returns>True when the file has any of the indicated attributes,
        /// otherwise false.</returns>
        private static bool HasAnyOf(string filePath, params FileAttributes[] attributes)
        {
            bool hasAnyOf = false;
            FileInfo fileInfo = new FileInfo(filePath);
            foreach (FileAttributes attribute in attributes)
            {
                // |= gives true if any single attribute in the list is fully present; an empty
                // list gives false.
                hasAnyOf |= (HasAttribute(fileInfo, attribute));
            }

            return (hasAnyOf);
        }

        /// <summary>
        /// Check to see if a file has a particular attribute.
        /// </summary>
        /// <param name="fileInfo">File info object loaded with the file potentially having
        /// given attributes.</param>
        /// <param name="attribute">The attribute to look for.</param>
        /// <returns>True when the file has the attribute, otherwise false.</returns>
        private static bool HasAttribute(FileInfo fileInfo, FileAttributes attribute)
        {
            // The mask must match exactly, so a combined attribute needs all of its bits.
            return ((fileInfo.Attributes & attribute) == attribute);
        }

        /// <summary>
        /// Get valid Windows path for a given path, which may specify a legacy
        /// DOS file name that's really hard to use from Windows.
        /// </summary>
        /// <param name="path">Path that may include a legacy DOS file name.</param>
        /// <returns>Path that includes a Windows-usable file name.</returns>
        public static string RemoveLegacyDosPath(string path)
        {
            // A path whose last name is "con", in any case, has its last character replaced: "CON"
            // becomes "CO_", while "falcon" stays as it is.
            string name = path.Substring(path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) + 1).ToLower();
            if (name == "con")
            {
                StringBuilder safePath = new StringBuilder(path);
                safePath[path.Length - 1] = InvalidCharSubstitute;
                path = safePath.ToString();
            }
            else if (name.Length == "com1".Length)
            {
                // A four-character last name starting "lpt" or "com" has its final character
                // replaced: "com1" becomes "com_".
                string pathTrunk = name.Substring(0, "com".Length);
                switch (pathTrunk)
                {
                    case "com":
                    case "lpt":
                        {
                            StringBuilder safePath = new StringBuilder(path);
                            safePath[path.Length - 1] = InvalidCharSubstitute;
                            path = safePath.ToString();
                            break;
                        }
                    default: 
                        {
                            break;
                        }
                }
            }
            return (path);
        }

        #endregion
        #region Shared utility

        /// <summary>
        /// Create a folder with a name the same as or derived from the given path.
        /// </summary>
        /// <param name="preferredPath">The preferred name for the folder: this may
        /// trigger the use of a slightly modified name for the new folder; however,
        /// this is guaranteed not to trigger an exception or leave the file system in
        /// an inconsistent state.</param>
        /// <param name="libCallDepth">The number of support library calls already
        /// made in this file operation sequence.</param>
        /// <returns>The name of the unique folder created; this will be the full path of
        /// the folder, correspond to preferredPath when it wasn't too long and was unique
        /// in the parent folder, but may be shorted and/or have something appended in
        /// other cases.</returns>
        /// <exception cref="ArgumentNullException">
        /// preferredPath cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// preferredPath cannot be empty.</exception>
        /// <exception cref="ArgumentException">
        /// A unique, valid path could not be formed -- the preferred path's length was too,
        /// or the parent path is too long.</exception>
        /// <exception cref="Exception">
        /// A unique file name could not be found; this is unexpected.</exception>
        protected static string CreateUniqueFolderPath(string preferredPath, int libCallDepth)
        {
            // Null and blank are both reported here as out of range, not as a null argument.
            libCallDepth++;
            if ((preferredPath == null) || (preferredPath.Trim().Length == 0))
            {
                throw new ArgumentOutOfRangeException("filePath", "Please provide a preferred name for the new folder");
            }
            // The length check runs before GetFullPath and again after, because expanding a
            // relative path can push it over the limit.
            if (preferredPath.Length > MaxFolderPathLen)
            {
                if (preferredPath.IndexOf(@"\", (MaxFolderPathLen - 1)) >= 0)
                {
                    throw new ArgumentException(
                        string.Format(
                        "Failed to make unique folder, parent path is too long \"{0}\"",
                        preferredPath));
                }
                else
                {
                    preferredPath = preferredPath.Substring(0, MaxFolderPathLen);
                }
            }

            // Legacy names are handled before GetFullPath, which could otherwise treat a device
            // name specially.
            preferredPath = FileHelper.RemoveLegacyDosPath(preferredPath);

            // Trailing separators are dropped, so the last name is the folder's and not empty.
            preferredPath = Path.GetFullPath(preferredPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (preferredPath.Length > MaxFolderPathLen)
            {
                if (preferredPath.IndexOf(@"\", (MaxFolderPathLen - 1)) >= 0)
                {
                    throw new ArgumentException(
                        string.Format(
                        "Failed to make unique folder, parent path is too long \"{0}\"",
                        preferredPath));
                }
                else
                {
                    preferredPath = preferredPath.Substring(0, MaxFolderPathLen);
                }
            }
            string folderPath = Path.GetDirectoryName(preferredPath).Trim();
            string folderName = Path.GetFileName(preferredPath);
            // The length is measured with the widest suffix, " (999)", so that every uniquifier
            // tried below fits within the limit.
            string preferredName = MakeFolderPath(folderPath, folderName, MaxUniquifier);
            if (preferredName.Length > MaxFolderPathLen)
            {
                // Example: a 253-character candidate is 6 over 247, so the folder name loses 6
                // characters.
                int spaceNeeded = preferredName.Length - MaxFolderPathLen;
                int folderNameMaxLen = folderName.Length - spaceNeeded;
                // If fewer than 10 characters of the name would remain, the method throws instead
                // of creating a barely recognisable name.
                if (folderNameMaxLen < 10)
                {
                    throw new ArgumentException(string.Format("Failed to make unique folder, path would be too long \"{0}\"", preferredName));
                }
                folderName = folderName.Substring(0, folderNameMaxLen).Trim();
            }

            // Uniquifier 0 tries the plain name, then " (1)" up to " (999)" are appended in turn.
            for (int uniquifier = 0; uniquifier <= MaxUniquifier; uniquifier++)
            {
                string candidatePath = MakeFolderPath(folderPath, folderName, uniquifier);
                if (CreateUniqueFolderOK(candidatePath, libCallDepth))
                {
                    return (candidatePath);
                }
            }

            // this should never happen because MaxUniquifier is so large:
            throw new Exception("Failed to create unique name for folder \"" +
                                MakeFolderPath(folderPath, folderName, 0) +
                                "\" please report this error.");
        }

        /// <summary>
        /// Create a unique file path starting with a preferred path.
        /// </summary>
        /// <param name="folderPath">The path describing the file's folder.</param>
        /// <param name="fileName">The path describing the file's name withtin the folder.</param>
        /// <param name="libCallDepth">The number of support library calls already
        /// made in this file operation sequence.</param>
        /// <returns>A unique path based on the given path and naming convention.</returns>
        protected static string CreateUniqueFilePath(string folderPath, string fileName, int libCallDepth)
        {
            // The folder must already fit the 247 limit after expansion; only the file name is
            // shortened, never the folder.
            libCallDepth++;
            folderPath = Path.GetFullPath(folderPath);
            if (folderPath.Length > MaxFolderPathLen)
            {
                throw new ArgumentException(
                    string.Format("Failed to make unique file, folder path is too long \"{0}\"", folderPath));
            }
            string fileNameNoExt = Path.GetFileNameWithoutExtension(fileName).Trim();
            string extension = Path.GetExtension(fileName).Trim();
            // As with folders, the worst-case " (999)" suffix is used to decide how much of the
            // name to trim.
            string preferredFilePath = MakeFilePath(folderPath, fileNameNoExt, MaxUniquifier, extension);
            if (preferredFilePath.Length > MaxFilePathLen)
            {
                int spaceNeeded = preferredFilePath.Length - MaxFilePathLen;
                int fileNameMaxLen = fileNameNoExt.Length - spaceNeeded;
                // At least 8 characters of the name without its extension must remain; otherwise
                // the method throws.
                if (fileNameMaxLen < 8)
                {
                    throw new ArgumentException(string.Format("Failed to make unique file, path would be too long \"{0}\"", preferredFilePath));
                }
                fileNameNoExt = fileNameNoExt.Substring(0, fileNameMaxLen).Trim();
            }
            // The folder is created before the loop, so each attempt below only has to create the
            // file.
            EnsureFolderExists(folderPath);
            for (int uniquifier = 0; uniquifier <= MaxUniquifier; uniquifier++)
            {
                string candidatePath = MakeFilePath(folderPath, fileNameNoExt, uniquifier, extension);
                if (CreateUniqueFileOK(candidatePath, libCallDepth))
                {
                    return (candidatePath);
                }
            }

            // this should never happen because MaxUniquifier is so large:
            throw new Exception("Failed to create unique name for file \"" +
                                MakeFilePath(folderPath, fileNameNoExt, 0, extension) +
                                "\" please report this error.");
        }

        protected static bool CreateUniqueFolderOK(string path, int libCallDepth)
        {
            libCallDepth++;
            // The lock serialises the check and the create only among callers in this process.
            lock (createFolderLock)
            {
                if (Directory.Exists(path))
                {
                    return (false);
                }
                else
                {
                    // A file with the same name also blocks the folder name, so the next
                    // uniquifier is tried.
                    if (File.Exists(path))
                    {
                        return (false);
                    }
                }

                Directory.CreateDirectory(path);
            }

            return (true);
        }

        protected static bool CreateUniqueFileOK(string path, int libCallDepth)
        {
            libCallDepth++;
            lock (createFileLock)
            {
                // A folder with the same name also blocks the file name.
                if (File.Exists(path) || Directory.Exists(path))
                {
                    return (false);
                }

                // CreateNew throws if the file appeared in the meantime; the empty file is closed
                // at once and left in place to reserve the name for the caller.
                File.Open(path, FileMode.CreateNew).Close();
            }

            return (true);
        }

        /// <summary>
        /// Get a folder path, possibly uniquified within its parent by a uniquifier.
        /// </summary>
        /// <param name="parentPath">Parent for the folder path.</param>
        /// <param name="baseName">Base name preceding the uniquifier (which is ignored
        /// when uniquifier is zero).</param>
        /// <param name="uniquifier">Uniquifier to apply to the baseName.</param>
        /// <returns>Folder path conforming to the given parents, etc.</returns>
        private static string MakeFolderPath(string parentPath, string baseName, int uniquifier)
        {
            string folderName = (uniquifier == 0)
                                   ? string.Format("{0}", baseName)
                                   : string.Format("{0} ({1})", baseName, uniquifier);
            return (Path.Combine(parentPath, folderName));

        }

        /// <summary>
        /// Get a file path, possibly uniquified within its folder by a uniquifier.
        /// </summary>
        /// <param name="folderPath">Folder for the file path.</param>
        /// <param name="fileNameNoExt">File path's name without its extension.</param>
        /// <param name="uniquifier">Uniquifier to apply to the fileNameNoExt.</param>
        /// <param name="extension">File path's extension.</param>
        /// <returns>File path conforming to the given folders, etc.</returns>
        private static string MakeFilePath(string folderPath, string fileNameNoExt, int uniquifier, string extension)
        {
            // The uniquifier goes before the extension, for example "report (3).txt".
            string fileName = (uniquifier == 0)
                                  ? string.Format("{0}{1}", fileNameNoExt, extension)
                                  : string.Format("{0} ({2}){1}", fileNameNoExt, extension, uniquifier);
            return (Path.Combine(folderPath, fileName));
        }

        private static void EnsureFolderExists(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// Try to delete a file at a given path. 
        /// </summary>
        /// <param name="filePath">Path of the file to be deleted.</param>
        /// <param name="libCallDepth">The number of support library calls already
        /// made in this file operation sequence.</param>
        /// <returns>True when the file was deleted, otherwise false.</returns>
        private static bool DeleteFile(string filePath, int libCallDepth)
        {
            libCallDepth++;
            try
            {
                // File.Delete does not throw for a missing file, so a path that is already gone
                // returns true.
                File.Delete(filePath);
                return (true);
            }
            catch (IOException)
            { }
            catch (UnauthorizedAccessException)
            { }
            catch (Exception)
            { }

            return (false);
        }

        /// <summary>
        /// See the description for GetRelative path -- this method can call 
        /// itself recursively.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="folderPath"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string RelativeFilePath(string filePath, string folderPath, string prefix)
        {
            // Once climbing reaches the drive root, the result is "\" plus the path below the
            // root, and the "..\" prefix built so far is not kept.
            if (IsRootFolder(folderPath))
            {
                return (RootRelativePath(filePath, folderPath, @"\"));
            }

            // Either separator after the folder counts, so "c:\a" does not match "c:\ab\f.txt".
            if (filePath.ToLower().StartsWith(folderPath + directorySeparator) ||
                filePath.ToLower().StartsWith(folderPath + altDirectorySeparator))
            {
                // The +1 skips the separator; for example, climbing from c:\x\z to c:\x for
                // c:\x\y\f.txt gives "..\y\f.txt".
                return (prefix + filePath.Substring(folderPath.Length + 1));
            }

            return (RelativeFilePath(
                filePath, 
                Path.GetDirectoryName(folderPath),
                @"..\" + prefix));
        }

        /// <summary>
        /// Get the relative path to the file from the folder path. If the file
        /// is not in the folder, return the full path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="rootPath"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string RootRelativePath(string filePath, string rootPath, string prefix)
        {
            // rootPath arrives lowered, so this comparison ignores case.
            if (filePath.ToLower().StartsWith(rootPath))
            {
                return (prefix + filePath.Substring(rootPath.Length));
            }

            // A file on a different root comes back unchanged as its full path.
            return (filePath);
        }

        private static bool EndsWithDirectorySeparator(string path)
        {
            return (path.EndsWith(directorySeparator) || path.EndsWith(altDirectorySeparator));
        }

        private static bool IsRootFolder(string path)
        {
            // This is true only when the path equals its own root, for example "c:\".
            return (path == Path.GetPathRoot(path));
        }

        #endregion

        #region Data members

        /// <summary>
        /// The limits are 247 for folders and 260 for files.
        /// </summary>
        protected const int MaxFolderPathLen = 247;
        protected const int MaxFilePathLen = 260;

        /// <summary>
        /// Maximum parenthesized number appended to a file to help make it unique in its folder; this 
        /// is the last one tried: one less than this number is the last number tried before this one.
        /// When even this number is tried and the file is thought not to be unique, an exception is thrown.
        /// </summary>
        private const int MaxUniquifier = 999;
        private const char InvalidCharSubstitute = '_';

        /// <summary>
        /// These are strings so they can be appended and passed to StartsWith and EndsWith.
        /// </summary>
        private static readonly string directorySeparator = Path.DirectorySeparatorChar.ToString();
        private static readonly string altDirectorySeparator = Path.AltDirectorySeparatorChar.ToString();

        private static object createFileLock = new object();
        private static object createFolderLock = new object();

        #endregion
    }
}

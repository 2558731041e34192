using System;
using System.IO;
using System.Security;

namespace VelviVex
{
	/// <summary>
	/// Helper class to ease the process of creating and using temporary files.
	/// </summary>
	/// <remarks>
	/// This class creates temporary files in the "current user" temporary files
	/// folder. Ensuring this class is disposed of will ensure that the temporary
	/// files are removed afterwards. A finalizer is included that will also attempt
	/// to remove any remaining temporary files should the object be finialized and not
	/// properly disposed.
	/// 
	/// Static methods DeleteTempFile() and DeleteTempFolder() may also be used
	/// directly.
	/// </remarks>
	public class TempFileHelper : FileHelper, IDisposable
	{
		private bool disposed;
		private string tempFolderPath;
		private const char substitutePathChar = '_';
		private const int MaxTempFolderNameLen = 30;


		/// <summary>
		/// Create a new TempFileHelper using the provided name as the basis for constructing
		/// a unique temporary folder from which temporary files can be created.
		/// </summary>
		/// <param name="folderName"></param>
		/// <remarks>
		/// The name provided here must only be a name and not a full path. Any invalid characters
		/// will be removed. Once the temp file helper is disposed, the temp folder
		/// is removed along with any files created in it.
		/// 
		/// A finalizer is included that will also attempt to remove the temp folder and
		/// all its contents should the TempFileHelper never be disposed.
		/// 
		/// The folder name must not be null or empty. Longer names are truncated to stay
		/// within the Windows MAX_PATH application constraint.
		/// </remarks>
		public TempFileHelper(string folderName)
			: base()
		{
			// The parameter name given in the exception does not match this argument.
			if (folderName == null || folderName.Trim().Length == 0)
			{
				throw new ArgumentOutOfRangeException("filePath", "Please provide a folder for the temp file");
			}
			// Truncation is done before trimming and cleaning, so the final name may be shorter
			// than 30 characters.
			if (folderName.Length > MaxTempFolderNameLen)
			{
				folderName = folderName.Substring(0, MaxTempFolderNameLen);
			}
			folderName = GetValidRelativeFilePath(folderName.Trim());
			// The unique folder sits under a shared root in the user's temp folder, so different
			// instances do not collide.
			tempFolderPath = CreateUniqueFolderPath(Path.Combine(RootFolderPath, folderName), 1);
		}


		protected static string RootFolderPath
		{
			// Every helper shares this root under the user temp path.
			get { return Path.Combine(Path.GetTempPath(), @"EVBEDEX"); }
		}


		/// <summary>
		/// Get the full path for the temp folder used by the current instance.
		/// </summary>
		public string FolderPath
		{
			get { return tempFolderPath; }
		}


		/// <summary>
		/// Create a unique name in the temp folder that is based on the name provided.
		/// </summary>
		/// <param name="fileName"></param>
		/// <remarks>
		/// This method uses CreateUniqueFilePath() to create the temporary filename. The name
		/// provided is made a valid file name first and it may
		/// or may not contain an extension.
		/// 
		/// The calling code may do anything it wants with the file.
		/// </remarks>
		public string CreateFile(string fileName)
		{
			if (disposed)
			{
				throw new InvalidOperationException("Cannot use a TempFileHelper instance after it has been Disposed.");
			}
			// Whitespace-only names are rejected like empty ones.
			if (fileName == null || fileName.Trim().Length == 0)
			{
				throw new ArgumentOutOfRangeException("fileName", "Please provide a name for the temp file.");
			}
			fileName = GetValidFileName(fileName);
			// A unique path is returned within this instance's folder; creation and cleanup of the
			// file are the caller's job until Dispose removes the folder.
			return CreateUniqueFilePath(tempFolderPath, fileName, 1);
		}


		/// <summary>
		/// Delete the specified temp file and return a value indicating whether the deletion (or attempt)
		/// was successful.
		/// </summary>
		/// <param name="tempFilePath"></param>
		/// <remarks>
		/// If the file is not actually deleted (because the file does not exist)
		/// true is still returned.
		/// 
		/// It is not advisable to attempt to delete everything in a temp folder as there
		/// may be other instances of an application using the same temp folder, and
		/// the folder is shared by all instances of the application.
		/// </remarks>
		public bool DeleteFile(string tempFilePath)
		{
			return DeleteFile(tempFilePath, 1);
		}


		/// <summary>
		/// Delete the specified temp file and return a value indicating whether the deletion (or attempt)
		/// was successful.
		/// </summary>
		/// <param name="filePath"></param>
		/// <remarks>
		/// This method will return false if the path is a folder, the file cannot be deleted
		/// or if the volume is write-protected. If the file does not exist, true is returned.
		/// Otherwise the file will be deleted and the method will return true.
		/// 
		/// This method is provided to help remove the temp file in the event that the TempFileHelper
		/// class is not being used, thus it always deletes the file whenever called.
		/// </remarks>
		public static bool DeleteTempFile(string filePath)
		{
			return DeleteFile(filePath, 1);
		}


		/// <summary>
		/// Delete the specified temp folder and any and all files within it and
		/// return a value indicating whether all files and folders were deleted successfully.
		/// </summary>
		/// <param name="folderPath"></param>
		public static bool DeleteTempFolder(string folderPath)
		{
			return DeleteFolder(folderPath, 1);
		}


		/// <summary>
		/// Return the number of files in the temp folder.
		/// </summary>
		/// <returns></returns>
		[Obsolete("Use FileCount property instead. Library no longer writes to log", true)]
		public int LogAnyLeaks()
		{
			return FileCount;
		}


		/// <summary>
		/// Get the number of files that that are located in the temp folder.
		/// </summary>
		public int FileCount
		{
			// Counts only files directly in the folder, not in subfolders; throws if the folder no
			// longer exists.
			get { return Directory.GetFiles(tempFolderPath).Length; }
		}


		/// <summary>
		/// Return the temp folder name as the string value for this object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Path.GetFileName(tempFolderPath);
		}


		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true, 1);
			// The finalizer is skipped once cleanup has run.
			GC.SuppressFinalize(this);
		}


		~TempFileHelper()
		{
			// Finalizer cleanup is attempted too, so the folder can vanish without an explicit
			// Dispose. It is best effort: an error escaping the finalizer thread would end the
			// whole process.
			try
			{
				Dispose(false, 0);
			}
			catch (Exception)
			{
			}
		}


		private void Dispose(bool disposing, int libCallDepth)
		{
			libCallDepth++;
			if (disposed)
			{
				// Repeated Dispose calls are no-ops.
				return;
			}
			DeleteFolder(tempFolderPath, libCallDepth);
			// Marked disposed even if deletion fails, so the folder is never retried and later
			// CreateFile calls throw.
			disposed = true;
		}

		#endregion


		#region Privates
		private string GetValidRelativeFilePath(string rawPath)
		{
			string root = Path.GetPathRoot(rawPath);
			// A rooted name has its root removed so it cannot escape the temp root.
			if (root.Length > 0)
			{
				rawPath = rawPath.Substring(root.Length);
			}
			return GetValidPath(rawPath);
		}


		private static bool DeleteFolder(string folderPath, int libCallDepth)
		{
			libCallDepth++;
			if (!Directory.Exists(folderPath))
			{
				return true;
			}

			// Delete sub-folders and files before deleting the folder itself
			foreach (string subFolder in Directory.GetDirectories(folderPath))
			{
				// Contents are cleared first so read-only files have their flag removed before the
				// recursive delete.
				DeleteFolder(subFolder, libCallDepth);
			}
			foreach (string file in Directory.GetFiles(folderPath))
			{
				DeleteFile(file, libCallDepth);
			}
			try
			{
				Directory.Delete(folderPath, true);
				return true;
			}
			catch (DirectoryNotFoundException)
			{
				// Another process removing the folder first still counts as success.
				return true;
			}
			catch (IOException)
			{
				// Only IOException is turned into false; access errors propagate to the caller.
				return false;
			}
		}


		private static bool DeleteFile(string tempFilePath, int libCallDepth)
		{
			libCallDepth++;
			try
			{
				if (Directory.Exists(tempFilePath))
				{
					// A folder at this path is never deleted by the file routine.
					return false;
				}
				if (!File.Exists(tempFilePath))
				{
					return true;
				}
				FileInfo info = new FileInfo(tempFilePath);
				// The read-only flag must be cleared or File.Delete raises
				// UnauthorizedAccessException.
				info.IsReadOnly = false;
				File.Delete(tempFilePath);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			catch (SecurityException)
			{
				return false;
			}
		}


		#endregion
	}
}

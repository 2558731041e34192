using System;
using System.IO;

namespace VelviVex
{
	/// <summary>
	/// Create a sticky path object that can persist across application runs.
	/// </summary>
	/// <remarks>
	/// This class allows simple file/folder paths to be easily stored from one application run to the next.
	/// The Value property allows code to store and access the sticky path value.
	/// 
	/// If an attempt is made to store the path to a file, the path to the folder
	/// containing the file will be stored instead.
	/// 
	/// Sticky paths are stored in the Windows Registry.
	/// </remarks>
	public class StickyPath : StickyString
	{
		/// <summary>
		/// Create a new sticky path using the specified identifier. The default value will be the path specified
		/// by the Environment.SpecialFolder that is provided. An additional subfolder path can also be specified.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="specialFolder"></param>
		/// <param name="subFolderPath"></param>
		public StickyPath(string id, Environment.SpecialFolder specialFolder, string subFolderPath)
			: base(id, GetFolderPath(specialFolder, subFolderPath))
		{
		}


		/// <summary>
		/// Create a new sticky path using the specified identifier. The default value will be the path specified
		/// by the Environment.SpecialFolder that is provided.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="specialFolder"></param>
		public StickyPath(string id, Environment.SpecialFolder specialFolder)
			: this(id, specialFolder, null)
		{
		}


		/// <summary>
		/// Create a new sticky path using the specified identifier. The default value will be the value
		/// of the original sticky path. This allows a copy to be made of an existing sticky path.
		/// Note that the new sticky path will not make any changes to the original. The new path will
		/// point to the same location as the original path, but changing the new path will not
		/// also alter the original.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="original"></param>
		public StickyPath(string id, StickyPath original)
			: base(id, original.Value)
		{
		}


		/// <summary>
		/// Get/set the Windows Registry key path where all sticky path values are stored.
		/// </summary>
		public static string RegistryKeyPath
		{
			// Paths share the strings key with StickyString, so a path and a string with the same
			// ID overwrite each other.
			get { return stringRegKeyPath; }
			set { throw new InvalidOperationException();}
		}


		/// <summary>
		/// Get/set the path value stored by the sticky path.
		/// </summary>
		/// <remarks>
		/// If an attempt is made to store a file path in this object, the folder
		/// containing the file will be stored instead. A directory path (with no file part)
		/// can be stored normally.
		/// </remarks>
		public override string Value
		{
			get { return base.Value; }
			set
			{
				// A value naming an existing folder is stored as is; anything else, including a
				// folder that does not exist yet, is reduced to its parent folder.
				if (Directory.Exists(value))
				{
					base.Value = value;
				}
				else
				{
					// For a root such as C:\ that is not an existing directory, GetDirectoryName
					// returns null, and a null value goes to SetString.
					base.Value = Path.GetDirectoryName(value);
				}
			}
		}


		/// <summary>
		/// Get the absolute folder path of the specified Environment.SpecialFolder, optionally
		/// including the absolute path to a subfolder.
		/// </summary>
		/// <param name="rootFolder"></param>
		/// <param name="subPath"></param>
		/// <returns></returns>
		private static string GetFolderPath(Environment.SpecialFolder rootFolder, string subPath)
		{
			string rootFolderPath = Environment.GetFolderPath(rootFolder);
			// Without a subfolder the special folder path itself is the default.
			if (subPath == null)
			{
				return rootFolderPath;
			}

			// Example: a root of C:\Users\me\Documents with subPath "App\Data" yields
			// C:\Users\me\Documents\App\Data; the folder is not created.
			return Path.Combine(rootFolderPath, subPath);
		}
	}
}

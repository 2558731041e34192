using System;
using Microsoft.Win32;

namespace VelviVex
{
	/// <summary>
	/// Base class for sticky values. Sticky values allow values to be easily stored
	/// so that they will retain their value "stickily" from one application run to the next.
	/// </summary>
	/// <remarks>
	/// Sticky values are stored in the Windows Registry.
	/// </remarks>
	public abstract class StickyValue
	{
		/// <summary>
		/// Subclass key paths are combined from this once at their own type initialization, so set
		/// this before any sticky type is touched.
		/// </summary>
		protected static string stickyRootRegKeyPath = @"Software\Lorrovik Systems\Sticky Values";
		protected string registryName;


		/// <summary>
		/// Get/set the root Windows Registry key path for all values stored by subclasses.
		/// </summary>
		/// <remarks>
		/// It is recommended that this value is not changed. In most cases the default value will suffice.
		/// Changing this value will completely change where sticky
		/// values are stored, which will mean that any applications that have come to
		/// rely on sticky values being stored in a certain locaion will not be able to find
		/// those values if the location is changed.
		/// </remarks>
		public static string RegistryKeyPath
		{
			get { return stickyRootRegKeyPath; }
			set { stickyRootRegKeyPath = value; }
		}


		/// <summary>
		/// Base constructor for use by subclasses to assign the given ID to the sticky value.
		/// Throws an exception if the ID is null or empty.
		/// </summary>
		/// <param name="id"></param>
		protected StickyValue(string id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id", "Cannot create a sticky value with null ID");
			}

			// Surrounding spaces are ignored, so " a " and "a" share one stored value.
			id = id.Trim();
			if (id.Length == 0)
			{
				throw new ArgumentException("Cannot use empty string as a sticky value ID", "id");
			}

			// Distinct IDs may map to the same registry name after this conversion and then share
			// storage.
			this.registryName = RegistryHelper.MakeValidName(id);
		}
	}
}

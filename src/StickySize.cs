using System;
using System.Drawing;
using Microsoft.Win32;

namespace VelviVex
{
	/// <summary>
	/// Create a sticky Size object that can persist across application runs.
	/// </summary>
	/// <remarks>
	/// This class allows Sizes to be easily stored from one application run to the next.
	/// The Value property allows code to store and access the sticky Size value.
	/// The Size is stored as a pair of integer values.
	/// 
	/// Sticky Sizes are stored in the Windows Registry.
	/// </remarks>
	public class StickySize : StickyValue
	{
		private Size defaultValue;

		/// <summary>
		/// Get/set the Windows Registry key path where all sticky Sizes are stored.
		/// </summary>
		public static string RegistryKeyPath
		{
			get { return sizeRegKeyPath; }
			// Always throws; the location cannot be overridden per type.
			set { throw new InvalidOperationException(); }
		}


		/// <summary>
		/// Create a sticky Size value with the specified identifier and default value.
		/// </summary>
		/// <param name="id"></param>
		/// <remarks>
		/// If multiple sticky Size values are created with the same ID, they
		/// will all store their values in the same location, and thus updating any one
		/// of them will update all the others.
		/// </remarks>
		/// <param name="defaultValue"></param>
		public StickySize(string id, Size defaultValue)
			: base(id)
		{
			this.defaultValue = defaultValue;
		}


		/// <summary>
		/// Get/set the Size stored by the sticky object.
		/// </summary>
		/// <remarks>
		/// Get the stored Size value. Updating Value also saves the new value
		/// automatically, and is equivalent to setting Width and Height individually.
		/// </remarks>
		public Size Value
		{
			// Width and Height are read separately and may fall back to defaults independently.
			get { return new Size(Width, Height); }
			set
			{
				// Width is saved before Height in two writes, not atomically.
				Width = value.Width;
				Height = value.Height;
			}
		}


		/// <summary>
		/// Get/set the Width value of the stored Size.
		/// </summary>
		/// <remarks>
		/// These setters and getters are used to implement the Value getter/setter.
		/// They have been made private since it is likely a better idea to use this
		/// sticky Size as a whole instead of having access to just the Width or Height
		/// individually.
		/// </remarks>
		private int Width
		{
			// Stored under the ID plus " Width" and " Height", two integer values per size.
			get { return RegistryHelper.GetInt(registryName + " Width", sizeRegKeyPath, defaultValue.Width, Registry.CurrentUser, 2); }
			set { RegistryHelper.SetInt(value, registryName + " Width", sizeRegKeyPath, Registry.CurrentUser, 2); }
		}


		/// <summary>
		/// Get/set the Height value of the stored Size.
		/// </summary>
		/// <remarks>
		/// These setters and getters are used to implement the Value getter/setter.
		/// They have been made private since it is likely a better idea to use this
		/// sticky Size as a whole instead of having access to just the Width or Height
		/// individually.
		/// </remarks>
		private int Height
		{
			get { return RegistryHelper.GetInt(registryName + " Height", sizeRegKeyPath, defaultValue.Height, Registry.CurrentUser, 2); }
			set { RegistryHelper.SetInt(value, registryName + " Height", sizeRegKeyPath, Registry.CurrentUser, 2); }
		}


		/// <summary>
		/// Computed once when the type initializes, so later root changes do not apply here.
		/// </summary>
		private static string sizeRegKeyPath = System.IO.Path.Combine(stickyRootRegKeyPath, "sizes");
	}
}

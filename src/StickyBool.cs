using System;
using Microsoft.Win32;

namespace VelviVex
{
	/// <summary>
	/// Create a sticky bool object that can persist across application runs.
	/// </summary>
	/// <remarks>
	/// This class allows simple boolean values to be easily stored from one application run to the next.
	/// The Value property allows code to store and access the sticky boolean value.
	/// 
	/// Sticky bools are stored in the Windows Registry.
	/// </remarks>
	public class StickyBool : StickyValue
	{
		private bool defaultValue;

		/// <summary>
		/// Get/set the Windows Registry key path where all sticky bool values are stored.
		/// </summary>
		public static string RegistryKeyPath
		{
			get { return boolRegKeyPath; }
			// The path is fixed per type; assignment always throws so the setter exists only for
			// symmetry with the base property.
			set { throw new InvalidOperationException(); }
		}


		/// <summary>
		/// Create a sticky boolean value with the specified identifier and default value.
		/// </summary>
		/// <param name="id"></param>
		/// <remarks>
		/// If multiple sticky boolean values are created with the same ID, they
		/// will all store their values in the same location, and thus updating any one
		/// of them will update all the others.
		/// </remarks>
		/// <param name="defaultValue"></param>
		public StickyBool(string id, bool defaultValue)
			: base(id)
		{
			this.defaultValue = defaultValue;
		}


		/// <summary>
		/// Get/set the boolean value stored by the sticky bool.
		/// </summary>
		public bool Value
		{
			// Reads from the current user's hive, falling back to the constructor default when no
			// value is stored.
			get { return RegistryHelper.GetBool(registryName, boolRegKeyPath, defaultValue, Registry.CurrentUser, 1); }
			set { RegistryHelper.SetBool(value, registryName, boolRegKeyPath, Registry.CurrentUser, 1); }
		}


		/// <summary>
		/// Computed once from the root path when the type initializes, so changing
		/// StickyValue.RegistryKeyPath afterwards does not move where booleans are stored.
		/// </summary>
		protected static string boolRegKeyPath = System.IO.Path.Combine(stickyRootRegKeyPath, "booleans");
	}
}

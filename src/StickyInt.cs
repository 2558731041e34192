using System;
using Microsoft.Win32;

namespace VelviVex
{
	/// <summary>
	/// Create a sticky int object that can persist across application runs.
	/// </summary>
	/// <remarks>
	/// This class allows simple integer values to be easily stored from one application run to the next.
	/// The Value property allows code to store and access the sticky int value.
	/// 
	/// Sticky ints are stored in the Windows Registry.
	/// </remarks>
	public class StickyInt : StickyValue
	{
		private int defaultValue;

		/// <summary>
		/// Get/set the Windows Registry key path where all sticky int values are stored.
		/// </summary>
		public static string RegistryKeyPath
		{
			get { return intRegKeyPath; }
			// Always throws; the integer location cannot be changed independently of the root.
			set { throw new InvalidOperationException(); }
		}


		/// <summary>
		/// Create a sticky integer value with the specified identifier and default value.
		/// </summary>
		/// <param name="id"></param>
		/// <remarks>
		/// If multiple sticky integer values are created with the same ID, they
		/// will all store their values in the same location, and thus updating any one
		/// of them will update all the others.
		/// </remarks>
		/// <param name="defaultValue"></param>
		public StickyInt(string id, int defaultValue)
			: base(id)
		{
			this.defaultValue = defaultValue;
		}


		/// <summary>
		/// Get/set the integer value stored by the sticky object.
		/// </summary>
		public int Value
		{
			// Returns the default given at construction when nothing has been stored under this
			// ID.
			get { return RegistryHelper.GetInt(registryName, intRegKeyPath, defaultValue, Registry.CurrentUser, 1); }
			set { RegistryHelper.SetInt(value, registryName, intRegKeyPath, Registry.CurrentUser, 1); }
		}


		/// <summary>
		/// Captured from the root path at type initialization; later changes to the root do not
		/// affect where integers go.
		/// </summary>
		protected static string intRegKeyPath = System.IO.Path.Combine(stickyRootRegKeyPath, "integers");
	}
}

using System;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace VelviVex
{
	/// <summary>
	/// Create a sticky string object that can persist across application runs.
	/// </summary>
	/// <remarks>
	/// This class allows simple string values to be easily stored from one application run to the next.
	/// The Value property allows code to store and access the sticky string value.
	/// 
	/// Sticky strings are stored in the Windows Registry.
	/// </remarks>
	public class StickyString : StickyValue
	{
		/// <summary>
		/// Protected so subclasses can reach the default they passed to the base constructor.
		/// </summary>
		protected string defaultValue;

		/// <summary>
		/// Get/set the Windows Registry key path where all sticky string values are stored.
		/// </summary>
		public static string RegistryKeyPath
		{
			get { return stringRegKeyPath; }
			set { throw new InvalidOperationException(); }
		}


		/// <summary>
		/// Create a sticky string value with the specified identifier and default value.
		/// </summary>
		/// <param name="id"></param>
		/// <remarks>
		/// If multiple sticky string values are created with the same ID, they
		/// will all store their values in the same location, and thus updating any one
		/// of them will update all the others.
		/// </remarks>
		/// <param name="defaultValue"></param>
		public StickyString(string id, string defaultValue)
			: base(id)
		{
			this.defaultValue = defaultValue;
		}


		/// <summary>
		/// Get/set the string value stored by the sticky string.
		/// </summary>
		public virtual string Value
		{
			// Virtual so StickyPath can rewrite values before they reach the registry.
			get { return RegistryHelper.GetString(registryName, stringRegKeyPath, defaultValue, Registry.CurrentUser, 1); }
			set { RegistryHelper.SetString(value, registryName, stringRegKeyPath, Registry.CurrentUser, 1); }
		}


		/// <summary>
		/// Clear any stored value and revert to the default value provided when the object was created.
		/// </summary>
		public void Clear()
		{
			// Removing the value makes later reads return the default again.
			RegistryHelper.DeleteValueOK(Registry.CurrentUser, registryName, stringRegKeyPath, 1);
		}


		/// <summary>
		/// Shared with StickyPath; fixed from the root path at type initialization.
		/// </summary>
		protected static string stringRegKeyPath = Path.Combine(stickyRootRegKeyPath, "strings");
	}
}

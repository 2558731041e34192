using System;
using System.Drawing;
using Microsoft.Win32;

namespace VelviVex
{
	/// <summary>
	/// Create a sticky Point object that can persist across application runs.
	/// </summary>
	/// <remarks>
	/// This class allows Points to be easily stored from one application run to the next.
	/// The Value property allows code to store and access the sticky Point value.
	/// The Point is stored as a pair of integer values.
	/// 
	/// Sticky Points are stored in the Windows Registry.
	/// </remarks>
	public class StickyPoint : StickyValue
	{
		private Point defaultValue;

		/// <summary>
		/// Get/set the Windows Registry key path where all sticky Points are stored.
		/// </summary>
		public static string RegistryKeyPath
		{
			get { return pointRegKeyPath; }
			// Always throws; the location follows the root path only.
			set { throw new InvalidOperationException(); }
		}


		/// <summary>
		/// Create a sticky Point value with the specified identifier and default value.
		/// </summary>
		/// <param name="id"></param>
		/// <remarks>
		/// If multiple sticky Point values are created with the same ID, they
		/// will all store their values in the same location, and thus updating any one
		/// of them will update all the others.
		/// </remarks>
		/// <param name="defaultValue"></param>
		public StickyPoint(string id, Point defaultValue)
			: base(id)
		{
			this.defaultValue = defaultValue;
		}


		/// <summary>
		/// Get/set the Point stored by the sticky object.
		/// </summary>
		/// <remarks>
		/// Get the stored point value. Updating Value also saves the new value
		/// automatically, and is equivalent to setting X and Y individually.
		/// </remarks>
		public Point Value
		{
			// Two separate registry reads, so X and Y come from independent values and may each
			// fall back to the default on its own.
			get { return new Point(X, Y); }
			set
			{
				// X is written before Y as two separate writes; a failure between them leaves a
				// mixed stored point.
				X = value.X;
				Y = value.Y;
			}
		}


		/// <summary>
		/// Get/set the X value of the stored point.
		/// </summary>
		/// <remarks>
		/// These setters and getters are used to implement the Value getter/setter.
		/// They have been made private since it is likely a better idea to use this
		/// sticky Point as a whole instead of having access to just the X or Y
		/// individually.
		/// </remarks>
		private int X
		{
			// The ID is suffixed with " X" and " Y", so one point occupies two registry values
			// under the points key.
			get { return RegistryHelper.GetInt(registryName + " X", pointRegKeyPath, defaultValue.X, Registry.CurrentUser, 2); }
			set { RegistryHelper.SetInt(value, registryName + " X", pointRegKeyPath, Registry.CurrentUser, 2); }
		}


		/// <summary>
		/// Get/set the Y value of the stored point.
		/// </summary>
		/// <remarks>
		/// These setters and getters are used to implement the Value getter/setter.
		/// They have been made private since it is likely a better idea to use this
		/// sticky Point as a whole instead of having access to just the X or Y
		/// individually.
		/// </remarks>
		private int Y
		{
			get { return RegistryHelper.GetInt(registryName + " Y", pointRegKeyPath, defaultValue.Y, Registry.CurrentUser, 2); }
			set { RegistryHelper.SetInt(value, registryName + " Y", pointRegKeyPath, Registry.CurrentUser, 2); }
		}


		/// <summary>
		/// Fixed at type initialization from the root path as it was then.
		/// </summary>
		private static string pointRegKeyPath = System.IO.Path.Combine(stickyRootRegKeyPath, "points");
	}
}

/*
 * Tests OncePerDay, which keeps a done flag for about a day, and OncePerInstall, which calls
 * UpdateInstall once per installed version and again when the work did not finish or a newer
 * install is recorded. Installer logs each call as "from > to" and can return false or throw, so
 * facts count how often the work ran. Facts using the install key delete it first so each starts
 * as a fresh install.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VelviVex.Tests
{
	public class RunOnceTests
	{
		private const string InstallKeyPath = @"Software\VelviVex Tests\Install";

		private class Installer : OncePerInstall
		{
			public readonly List<string> Updates = new List<string>();
			/// <summary>
			/// Result and Fail give the two ways a run can leave work unfinished: returning false
			/// or throwing.
			/// </summary>
			public bool Result = true;
			public bool Fail;

			public Installer(string version)
				: base(InstallKeyPath, new Version(version))
			{
			}

			protected override bool UpdateInstall(IWin32Window dialogOwner, Version fromVersion, Version toVersion)
			{
				Updates.Add(fromVersion + " > " + toVersion);
				if (Fail)
				{
					throw new InvalidOperationException("update failed");
				}
				return Result;
			}
		}

		private static List<string> Run(string version, bool result = true, bool fail = false)
		{
			Installer installer = new Installer(version) { Result = result, Fail = fail };
			// Null is passed as the owner for any dialog the update shows.
			installer.CheckForFirstRun(null);
			return installer.Updates;
		}

		[Fact]
		public void OncePerDayIsDoneForADay()
		{
			OncePerDay activity = new OncePerDay("test activity");
			activity.Done = false;
			Assert.False(activity.Done);

			activity.Done = true;
			Assert.True(new OncePerDay("test activity").Done);

			// Backdating the stored time by 25 hours makes Done false for the existing object, so
			// Done is read from the registry on each access.
			RegistryHelper.SetDateTime(DateTime.Now.AddHours(-25), "test activity", OncePerDay.RegistryKeyPath);
			Assert.False(activity.Done);

			activity.Done = true;
			activity.Done = false;
			Assert.False(activity.Done);
		}

		[Fact]
		public void OncePerInstallRunsOnNewInstallAndUpdate()
		{
			Registry.CurrentUser.DeleteSubKeyTree(InstallKeyPath, false);

			Assert.Equal(new[] { "0.0.0.0 > 1.0.0.0" }, Run("1.0.0.0"));
			Assert.Empty(Run("1.0.0.0"));
			Assert.Equal(new[] { "1.0.0.0 > 1.2.0.0" }, Run("1.2.0.0"));
			Assert.Empty(Run("1.2.0.0"));
		}

		[Fact]
		public void OncePerInstallRetriesWorkThatDidNotFinish()
		{
			Registry.CurrentUser.DeleteSubKeyTree(InstallKeyPath, false);

			// Assert.Single checks exactly one call per run: a false result and an exception both
			// leave the version unrecorded, so only the third run marks it done.
			Assert.Single(Run("2.0.0.0", result: false));
			Assert.Single(Run("2.0.0.0", fail: true));
			Assert.Single(Run("2.0.0.0"));
			Assert.Empty(Run("2.0.0.0"));
		}

		[Fact]
		public void OncePerInstallRunsAgainAfterAReinstall()
		{
			Registry.CurrentUser.DeleteSubKeyTree(InstallKeyPath, false);
			Run("3.0.0.0");

			// As an installer writes it: installed after the last first run.
			RegistryHelper.SetString(DateTime.Now.AddHours(-2).ToString("o"), "First run when", InstallKeyPath);
			// An "Installed when" later than "First run when", both in the round-trip "o" format,
			// makes the next run update again from and to the same version.
			RegistryHelper.SetString(DateTime.Now.AddHours(-1).ToString("o"), "Installed when", InstallKeyPath);

			Assert.Equal(new[] { "3.0.0.0 > 3.0.0.0" }, Run("3.0.0.0"));
			Assert.Empty(Run("3.0.0.0"));
		}
	}
}

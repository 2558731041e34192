using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Windows.Forms;

namespace VelviVex
{
    /// <summary>
    /// Base class that runs a subclass's new-install or update work on the first run after an
    /// install, recording the time and version in the per-user registry.
    /// </summary>
    public abstract class OncePerInstall
    {
        #region Customizable methods

        /// <summary>
        /// Perform actions for an application update an install by the user of a newer version 
        /// than what was previously installed in this account.
        /// </summary>
        /// <param name="dialogOwner">Owner of this method's message boxes etc - must be the main dialog of some kind.</param>
        /// <param name="fromVersion">Previously installed version's major, minor, update and build numbers.</param>
        /// <param name="toVersion">Recently installed version's major, minor, update and build numbers.</param>
        protected abstract bool UpdateInstall(IWin32Window dialogOwner, Version fromVersion, Version toVersion);

        /// <summary>
        /// Perform actions for an application's first-time-ever instal by the user.
        /// </summary>
        /// <param name="dialogOwner">Owner of this method's message boxes etc - must be the main dialog of some kind.</param>
        /// <param name="toVersion">Application version number as four, 32-bit numbers.</param>
        /// <returns>True when the work was done -- was sucessful -- and first run settings should
        /// be marked as complete. When false is returned, the method will be called again next time 
        /// the application runs.</returns>
        /// <remarks>By default this method calls UpdateInstall with a version of 0.0.0.0 to treat
        /// a first time install as an update.</remarks>
        protected virtual bool NewInstall(IWin32Window dialogOwner, Version toVersion)
        {
            return (this.UpdateInstall(dialogOwner, new Version(0, 0, 0, 0), toVersion));
        }

        #endregion
        #region Instance methods

        /// <summary>
        /// Create settings tracker with an initial version for tracking in case this version won't work well.
        /// </summary>
        /// <param name="subKeyPath">Registry sub-key for the application's per-user settings file,
        /// for example Software\Microsoft\VisualStudio\8.0.</param>
        /// <param name="currentVersion">Current version of the running application.</param>
        public OncePerInstall(string subKeyPath, Version currentVersion)
        {
            if (currentVersion == null)
            {
                throw new ArgumentNullException("currentVersion", "Please provide the application's current version.");
            }

            this.subKeyPath = subKeyPath;
            this.currentVersion = currentVersion;
        }

        /// <summary>
        /// Check to see if this is the first time this app has run (and been saved) since the 
        /// application was last installed (e.g. by the msi).
        /// </summary>
        /// <param name="dialogOwner">Owner of any dialogs shown to the user by the install activities.</param>
        public void CheckForFirstRun(IWin32Window dialogOwner)
        {
            int libCallDepth = 1;
            DateTime firstRunWhen;
            DateTime installedWhen;
            // Timestamps are checked first, then the recorded version; if neither is found, this
            // is treated as a new install.
            if (this.GetFirstRunWhenOK(out firstRunWhen, libCallDepth) &&
                this.GetInstalledWhenOK(out installedWhen, libCallDepth))
            {
                CheckForFirstRun(dialogOwner, installedWhen, firstRunWhen, libCallDepth);
                return;
            }

            Version firstRunVersion = null;
            if (this.GetFirstRunVersionOK(ref firstRunVersion, libCallDepth))
            {
                this.CheckForFirstRun(dialogOwner, firstRunVersion, libCallDepth);
                return;
            }

            // With nothing recorded, the new-install work runs for the current version.
            this.PerformNewInstallActivities(dialogOwner, this.currentVersion, libCallDepth);
        }

        #endregion
        #region Internal utility methods

        private void CheckForFirstRun(IWin32Window dialogOwner, DateTime installedWhen, DateTime firstRunWhen, int libCallDepth)
        {
            // If the install time is not later than the last first-run time, this install has
            // already been handled.
            if (installedWhen <= firstRunWhen)
            {
                return;  // nothing to do: this version has already been used to run this
            }

            Version fromVersion = new Version(0, 0, 0, 0);
            this.GetFirstRunVersionOK(ref fromVersion, libCallDepth);
            this.PerformUpdateInstallActivities(dialogOwner, fromVersion, this.currentVersion, libCallDepth);
        }

        private void CheckForFirstRun(IWin32Window dialogOwner, Version firstRunVersion, int libCallDepth)
        {
            // Version's == compares by value, so an equal stored version means nothing to do.
            if (firstRunVersion == this.currentVersion)
            {
                return;  // nothing to do: this version has already been used to run this
            }

            this.PerformUpdateInstallActivities(dialogOwner, firstRunVersion, this.currentVersion, libCallDepth);
        }

        private void PerformNewInstallActivities(IWin32Window dialogOwner, Version toVersion, int libCallDepth)
        {
            libCallDepth++;
            // Exceptions from the subclass are swallowed; the completion marks are then not
            // written, so the work runs again on the next start.
            try
            {
                if (this.NewInstall(dialogOwner, toVersion))
                {
                    this.MarkFirstRunCompleted(toVersion, libCallDepth);
                }
            }
            catch (Exception)
            {
            }
        }

        private void PerformUpdateInstallActivities(IWin32Window dialogOwner, Version fromVersion, Version toVersion, int libCallDepth)
        {
            libCallDepth++;
            try
            {
                if (this.UpdateInstall(dialogOwner, fromVersion, toVersion))
                {
                    this.MarkFirstRunCompleted(toVersion, libCallDepth);
                }
            }
            catch (Exception)
            {
            }
        }

        private void MarkFirstRunCompleted(Version currentVersion, int libCallDepth)
        {
            libCallDepth++;
            // The time is written before the version; both writes swallow their own errors.
            this.SetFirstRunWhen(DateTime.Now, libCallDepth);
            this.SetFirstRunVersion(currentVersion, libCallDepth);
        }

        private bool GetFirstRunWhenOK(out DateTime when, int libCallDepth)
        {
            libCallDepth++;
            // The first-run time defaults to MinValue and the install time to MaxValue, and each
            // default is kept when nothing is found.
            when = DateTime.MinValue;
            if (this.GetWhenOK(firstRunWhenValueNames, ref when, libCallDepth))
            {
                return (true);
            }
            return (this.GetOldFormatWhenOK(firstRunWhenValueNames, ref when, libCallDepth));
        }

        private bool GetFirstRunVersionOK(ref Version version, int libCallDepth)
        {
            libCallDepth++;
            return (this.GetVersionOK(firstRunVersionValueNames, ref version, libCallDepth));
        }

        private bool GetInstalledWhenOK(out DateTime when, int libCallDepth)
        {
            libCallDepth++;
            when = DateTime.MaxValue;
            if (this.GetWhenOK(installedWhenValueNames, ref when, libCallDepth))
            {
                return (true);
            }
            return (this.GetOldFormatWhenOK(installedWhenValueNames, ref when, libCallDepth));
        }

        private bool GetWhenOK(string[] valueNames, ref DateTime when, int libCallDepth)
        {
            libCallDepth++;
            string dateString = RegistryHelper.GetString(valueNames, subKeyPath, null, Registry.CurrentUser, libCallDepth);
            // A missing value comes back as null and is reported as not found.
            if (dateString == null)
            {
                return (false);
            }
            try
            {
                // Only the "o" round-trip format written by SetWhen is read here, so an old d/m/yyyy
                // time is never taken as m/d/yyyy by the current culture.
                when = DateTime.ParseExact(dateString, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Parse an old format DataTime from strings stored in the registry in the old format,
        /// for example d/m/yyyy h:mm:ss (with no leading zeros required).
        /// </summary>
        /// <param name="valueNames">Name for the registry value holding the string with the saved DateTime.</param>
        /// <param name="when">DateTime found in the registry; left unchanged when nothing was found or
        /// the string in the registry couldn't be read.</param>
        /// <returns>True when a DateTime was found in the registry in an expected format, otherwise false.</returns>
        private bool GetOldFormatWhenOK(string[] valueNames, ref DateTime when, int libCallDepth)
        {
            libCallDepth++;

            string dateString = RegistryHelper.GetString(valueNames, subKeyPath, null, Registry.CurrentUser, libCallDepth);
            if (dateString == null)
            {
                return (false);
            }

            // the old format is d/m/yyyy hh:mm:ss
            // (any num) "/" (any num) "/" (any num) " " (any num):(any num):(any num)
            Regex regexOldFormat = new Regex(@"(\d+)/(\d+)/(\d+)\s+(\d+):(\d+):(\d+)");
            Match match = regexOldFormat.Match(dateString);
            if (!match.Success)
            {
                return (false);
            }

            try
            { 
                int group = 1;
                int days = int.Parse(match.Groups[group++].Value);
                int months = int.Parse(match.Groups[group++].Value);
                int years = int.Parse(match.Groups[group++].Value);
                int hours = int.Parse(match.Groups[group++].Value);
                int minutes = int.Parse(match.Groups[group++].Value);
                int seconds = int.Parse(match.Groups[group++].Value);
                // An out-of-range part, such as month 13, makes DateTime throw, and the method
                // returns false.
                when = new DateTime(years, months, days, hours, minutes, seconds);
                return (true);
            }
            catch (Exception )
            {
            }
            return (false);
        }

        /// <summary>
        /// Parse a four 32-bit decimal number string to a Version.
        /// </summary>
        /// <param name="valueNames">Name for the registry value holding the string with the saved Version.</param>
        /// <param name="version">Version found in the regsitry, left unchanged when nothing was found.</param>
        /// <returns>True if any registry and it was in an expected format, otherwise false.</returns>
        private bool GetVersionOK(string[] valueNames, ref Version version, int libCallDepth)
        {
            libCallDepth++;

            string versionString = RegistryHelper.GetString(valueNames, subKeyPath, null, Registry.CurrentUser, libCallDepth);
            if (versionString == null)
            {
                return (false);
            }

            // Version is four 32-bit decimal numbers with or without leading zeros:
            // (any num) "." (any num) "." (any num) "." (any num)
            Regex regexVersion = new Regex(@"0*(\d+)\.0*(\d+)\.0*(\d+)\.0*(\d+)");
            Match match = regexVersion.Match(versionString);
            if (!match.Success)
            {
                return (false);
            }

            try
            {
                int group = 1;
                int major = int.Parse(match.Groups[group++].Value);
                int minor = int.Parse(match.Groups[group++].Value);
                int build = int.Parse(match.Groups[group++].Value);
                int revision = int.Parse(match.Groups[group++].Value);
                // Negative or overflowing parts throw and return false, leaving version unchanged.
                version = new Version(major, minor, build, revision);
                return (true);
            }
            catch (Exception)
            {
            }
            return (false);
        }

        private void SetFirstRunWhen(DateTime when, int libCallDepth)
        {
            libCallDepth++;
            this.SetWhen(firstRunWhenValueNames, when, libCallDepth);
        }

        private void SetWhen(string[] valueNames, DateTime when, int libCallDepth)
        {
            libCallDepth++;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException("Please provide a name for the DateTime value to be set");
            }
            try
            {
                // The "o" round-trip format keeps the full date and time, so DateTime.Parse can
                // read it back.
                RegistryHelper.SetString(when.ToString("o"), // ISO format means this can be converted back to a date
                    valueNames, subKeyPath, Registry.CurrentUser, libCallDepth);
            }
            catch (Exception)
            {
            }
        }

        private void SetFirstRunVersion(Version version, int libCallDepth)
        {
            libCallDepth++;
            this.SetVersion(firstRunVersionValueNames, version, libCallDepth);
        }

        private void SetVersion(string[] valueNames, Version version, int libCallDepth)
        {
            libCallDepth++;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException("Please provide a name for the Version value to be set");
            }
            try
            {
                // All four parts are always written, so the version regex can read the value back.
                string value = string.Format(
                    "{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
                RegistryHelper.SetString(value, valueNames, subKeyPath, Registry.CurrentUser, libCallDepth);
            }
            catch (Exception)
            { }
        }

        #endregion
        #region Variant constant data

        private static string[] firstRunWhenValueNames = new string[] { "First run when", "FirstRunWhen" };
        private static string[] firstRunVersionValueNames = new string[] { "First run version", "FirstRunVersion" };
        private static string[] installedWhenValueNames = new string[] { "Installed when", "InstalledWhen" };

        /// <summary>
        /// Per-user registry settings sub-tree where the first run and install when and version
        /// values are stored.
        /// </summary>
        private string subKeyPath;

        /// <summary>
        /// Current version of the running application: provided at construction.
        /// </summary>
        private Version currentVersion;

        #endregion
    }
}

using System;
using Microsoft.Win32;

namespace VelviVex
{
    /// <summary>
    /// Tracks an application's run-it-once-a-day activitie based on its
    /// settings in the per-user part of the registry.
    /// </summary>
    public class OncePerDay
    {
        #region Extra properties

        /// <summary>
        /// Get or set the static path to the top-level key that will hold
        /// the OncePerDay registry sub-keys.
        /// </summary>
        /// <remarks>By default all OncePerDay registry sub-keys reside in
        /// Software\Lorrovik Systems\Activities.</remarks>
        public static string RegistryKeyPath
        {
            get 
            { 
                return (activitiesRootRegKeyPath); 
            }
            set
            {
                // The path is static, so changing it moves the records of every instance,
                // including ones already created.
                activitiesRootRegKeyPath = value;
            }
        }

        /// <summary>
        /// Check to see if the activity has been performed within the last day,
        /// or specify if it is done now so that it will not be done again for the 
        /// next day.
        /// </summary>
        public bool Done
        {
            get 
            {
                int libCallDepth = 1;
                // A missing value reads as DateTime.MinValue, so the activity counts as not done.
                DateTime whenDone = RegistryHelper.GetDateTime(
                    registryName, activitiesRootRegKeyPath, DateTime.MinValue, 
                    Registry.CurrentUser, libCallDepth);
                // This is a rolling 24 hours, not a calendar day: done at 23:00, it stays done
                // until 23:00 the next day.
                return ((DateTime.Now - whenDone).TotalDays < 1); 
            }
            set
            {
                int libCallDepth = 1;
                // Setting true records the current time; setting false deletes the record so the
                // activity is due again.
                if (value)
                {
                    RegistryHelper.SetDateTime(
                        DateTime.Now, registryName, activitiesRootRegKeyPath, 
                        Registry.CurrentUser, libCallDepth);
                }
                else
                {
                    RegistryHelper.DeleteValueOK(
                        Registry.CurrentUser, registryName, activitiesRootRegKeyPath, libCallDepth);
                }
            }
        }

        #endregion
        #region Instance methods

        /// <summary>
        /// Create a new once-per-day activity setting.
        /// </summary>
        /// <param name="id">Activity identifier (used to create the key's name, so avoid
        /// using any Windows invalid key names).</param>
        /// <exception cref="ArgumentNullException">Thrown when the ID is null.</exception>
        /// <exception cref="ArgumentException"> Thrown when the ID is an empty string.</exception>
        public OncePerDay(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id", "Cannot create activity tracker with null ID");
            }
            // The ID is trimmed before the empty check, so an all-space ID is rejected.
            id = id.Trim();
            if (id.Length == 0)
            {
                throw new ArgumentException("Cannot use empty string as an activity tracker ID", "id");
            }

            this.registryName = RegistryHelper.MakeValidName(id);
        }

        #endregion
        #region Data elements

        /// <summary>
        /// Parent registry key for all OncePerDay records.
        /// </summary>
        private static string activitiesRootRegKeyPath = @"Software\Lorrovik Systems\Activities";

        private string registryName;

        #endregion
    }
}

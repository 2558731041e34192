using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;

namespace VelviVex
{
    /// <summary>
    /// An ini file, with access methods that wrap the Win32 API calls.
    /// </summary>
    /// <example>[.\UtilsTest.exe.ini]
    /// [Settings]
    /// Purpose=Program settings
    /// [Monitored]
    /// 01=File1.txt
    /// 02=File2.txt
    /// 03=File3.txt
    /// </example>
    public class IniFile
    {
        #region WRAPPER API

        /// <summary>
        /// The Unicode entry point matches the char[] buffer, so sizes are counted in characters.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string sectionName, string key, string defaultValue,
                                                  char[] buffer, int bufferSize, string filePath);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string sectionName, string key, string value, 
                                                  string filePath);

        #endregion

        #region Static methods

        /// <summary>
        /// Get the names of all sections within an INI file.
        /// </summary>
        /// <param name="filePath">Path of the INI file.</param>
        /// <returns>An array of the section names.</returns>
        public static string[] GetSectionNames(string filePath)
        {
            // With a null section and key, the API returns every section name, each
            // null-terminated, with a second null ending the list, hence two terminators.
            string[] sectionNames = ReadIni(filePath, null, null, "", 2);

            // A missing file comes back as one empty string, which is turned into an empty array.
            if ((sectionNames.Length == 1) && (sectionNames[0].Length == 0))
            {
                return (new string[0]);
            }

            return (sectionNames);
        }

        /// <summary>
        /// Get the keys within a section of an INI file.
        /// </summary>
        /// <param name="filePath">Path to the INI file.</param>
        /// <param name="sectionName">Name of the section in the INI file.</param>
        /// <returns>Array of keys.</returns>
        /// <exception cref="ArgumentNullException">When sectionName is null.</exception>
        public static string[] GetKeys(string filePath, string sectionName)
        {
            if (sectionName == null)
            {
                throw new ArgumentNullException("sectionName", "Please provide the name of the INI file [section] to read.");
            }

            // A null key lists the section's key names, using the same double-null layout.
            string[] keys = ReadIni(filePath, sectionName, null, "", 2);
           
            // A missing section can come back as one empty string, which is turned into an empty
            // array.
            if ((keys.Length == 1) && (keys[0].Length == 0))
            {
                return (new string[0]);
            }

            return (keys);
        }
        
        /// <summary>
        /// Read an INI file's value.
        /// </summary>
        /// <param name="filePath">Path to the INI file.</param>
        /// <param name="sectionName">Name of the section in the INI file.</param>
        /// <param name="key">Key whose value is to be read from the INI file.</param>
        /// <param name="defaultValue">Default value to return when the retrieved value is
        /// not present in the INI file.</param>
        /// <returns>The retrieved value, or the default value when the value was not found.</returns>
        /// <exception cref="ArgumentNullException">When sectionName or key is null.</exception>
        public static string GetValue(string filePath, string sectionName, string key, string defaultValue)
        {
            if (sectionName == null)
            {
                throw new ArgumentNullException("sectionName", "Please provide the name of the INI file [section] to read.");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key", "Please provide the INI file key= value to read.");
            }

            // With a key given, the API returns a single value with one terminator.
            string[] values = ReadIni(filePath, sectionName, key, defaultValue, 1);
            switch (values.Length)
            {
                // An empty value leaves a null at the buffer's start, so no strings are produced
                // and an empty string is returned.
                case 0:
                    {
                        return (string.Empty);
                    }
                case 1:
                    {
                        return (values[0]);
                    }
                default:
                    {
                        throw new Exception(string.Format(
                                                "Failed to read INI value, found {0} strings when expecting one.",
                                                values.Length));
                    }
            }
        }

        /// <summary>
        /// Set an INI file's value.
        /// </summary>
        /// <param name="filePath">Path to the INI file.</param>
        /// <param name="sectionName">Name of the section in the INI file.</param>
        /// <param name="key">Key for which  wand value is to be set in the INI file.</param>
        /// <param name="value">Value to be set to the INI file.</param>
        /// <exception cref="ArgumentNullException">When sectionName or key is null.</exception>
        /// <exception cref="Win32Exception">When the Win32 call fails.</exception>
        public static void SetValue(string filePath, string sectionName, string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "Please provide the INI file key= value to write.");
            }
            // A key with leading or trailing whitespace is rejected rather than written.
            if (key.Trim() != key)
            {
                throw new ArgumentException("Cannot write an INI file value with a key having leading or trailing whitespace.");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value", "Please provide a string value to write to the INI file.");
            }

            WriteIni(filePath, sectionName, key, value);
        }

        /// <summary>
        /// Delete a section from an INI file.
        /// </summary>
        /// <param name="filePath">Path to the INI file wheree sectionName appears.</param>
        /// <param name="sectionName">Name of the section to be deleted from the INI file.</param>
        public static void DeleteSection(string filePath, string sectionName)
        {
            // A null key makes the API delete the whole section.
            WriteIni(filePath, sectionName, null, "");
        }

        /// <summary>
        /// Delete a key= value from an INI file's section file.
        /// </summary>
        /// <param name="filePath">Path to the INI file where sectionName and value appear.</param>
        /// <param name="sectionName">Name of the INI file section from which the value is being cleared.</param>
        /// <param name="key">Key within the INI file of the value to clear.</param>
        public static void DeleteKey(string filePath, string sectionName, string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "Please provide the INI file key= value to write.");
            }

            // A null value makes the API delete just this key.
            WriteIni(filePath, sectionName, key, null);
        }

        #endregion
        #region Instance methods

        /// <summary>
        /// Create an INI file to read and write from.
        /// </summary>
        /// <param name="filePath">Path to the INI file.</param>
        public IniFile(string filePath)
        {
            // The path is made absolute once here, so the instance keeps pointing at the same file
            // if the working directory changes later.
            this.filePath = Path.GetFullPath(filePath);
        }

        /// <summary>
        /// Get the names of all sections within an INI file.
        /// </summary>
        /// <returns>An array of the section names.</returns>
        public string[] GetSectionNames()
        {
            return (IniFile.GetSectionNames(filePath));
        }

        /// <summary>
        /// Get the keys and values in the given section of the INI file.
        /// </summary>
        /// <param name="sectionName">Section of the INI file, the setion's [name].</param>
        /// <returns>The section's key/value pairs.</returns>
        public Dictionary<string, string> GetSection(string sectionName)
        {
            string[] keys = IniFile.GetKeys(filePath, sectionName);
            Dictionary<string, string> keyValues = new Dictionary<string, string>(keys.Length);
            foreach (string key in keys)
            {
                // Empty entries are skipped so they never become dictionary keys; a duplicate key
                // would make Add throw.
                if (key.Length != 0)
                {
                    // The default is never expected, because each key was just listed from the
                    // same section.
                    string value = IniFile.GetValue(filePath, sectionName, key, "Error - default value never used");
                    keyValues.Add(key, value);
                }
            }

            return (keyValues);
        }

        /// <summary>
        /// Read an INI file's value.
        /// </summary>
        /// <param name="sectionName">Name of the section in the INI file.</param>
        /// <param name="key">Key whose value is to be read from the INI file.</param>
        /// <param name="defaultValue">Default value to return when the retrieved value is
        /// not present in the INI file.</param>
        /// <returns>The retrieved value, or the default value when the value was not found.</returns>
        public string GetValue(string sectionName, string key, string defaultValue)
        {
            return (IniFile.GetValue(filePath, sectionName, key, defaultValue));
        }

        /// <summary>
        /// Set an INI file's value.
        /// </summary>
        /// <param name="sectionName">Name of the section in the INI file.</param>
        /// <param name="key">Key for which  wand value is to be set in the INI file.</param>
        /// <param name="value">Value to be set to the INI file.</param>
        public void SetValue(string sectionName, string key, string value)
        {
            IniFile.SetValue(filePath, sectionName, key, value);
        }

        /// <summary>
        /// Delete a section from the INI file.
        /// </summary>
        /// <param name="sectionName">Name of the section to be deleted from the INI file.</param>
        public void DeleteSection(string sectionName)
        {
            IniFile.DeleteSection(filePath, sectionName);
        }

        /// <summary>
        /// Delete a key= value from the INI file's section.
        /// </summary>
        /// <param name="sectionName">Name of the INI file section from which the value is being cleared.</param>
        /// <param name="key">Key within the INI file of the value to clear.</param>
        public void ClearValue(string sectionName, string key)
        {
            IniFile.DeleteKey(filePath, sectionName, key);
        }

        /// <summary>
        /// Get the relative path of a file relative to the INI's folder, returning
        /// the full path when it's not a child of the INI file's folder.
        /// </summary>
        /// <param name="filePath">Full path of the file whose relative path within the INI
        /// file's folder is desired.</param>
        /// <returns>Relative path of the file (when within the INI file's folder)
        /// or the full path (when not within the INI file's folder).</returns>
        public string GetRelativePath(string filePath)
        {
            // The trailing backslash stops a sibling such as C:\Data2 from matching the folder
            // C:\Data.
            string iniFileFolder = Path.GetDirectoryName(this.filePath) + @"\";
            string fullPath = Path.GetFullPath(filePath);
            if (fullPath.ToLower().StartsWith(iniFileFolder.ToLower()))
            {
                // The ".\" prefix is the only marker GetFullPath below recognises as relative to
                // the INI folder.
                return @".\" + fullPath.Substring(iniFileFolder.Length);
            }

            return (fullPath);
        }

        /// <summary>
        /// Get the full path of the file which might have a reative path within the
        /// INI file's folder or could that already be a full path.
        /// </summary>
        /// <param name="filePath">Full path of the file (if it's within the INI file's folder,
        /// it could also be relative if it begins with .\).</param>
        /// <returns>Full path.</returns>
        public string GetFullPath(string filePath)
        {
            if (filePath.StartsWith(@".\"))
            {
                // Combining with ".\x" and then calling GetFullPath resolves the dot against the
                // INI folder, not the working directory.
                filePath = Path.Combine(Path.GetDirectoryName(this.filePath), filePath);
            }

            return (Path.GetFullPath(filePath));
        }
        
        #endregion
        #region Shared utility

        /// <summary>
        /// Read an INI file's value(s).
        /// </summary>
        /// <param name="filePath">Path to the INI file.</param>
        /// <param name="sectionName">Name of the section in the INI file, or null to have all sections returned.</param>
        /// <param name="key">Key whose value is to be read from the INI file, or null to have all
        /// keys in the given section returned.</param>
        /// <param name="defaultValue">Default value to return when the retrieved value is
        /// not present in the INI file. This is ignored when key is null.</param>
        /// <param name="termNullCount">The number of trailing nulls in the 
        /// returned string -- will be one or two in practice -- nust not be 0 because this method
        /// always returns some characters in its string which will include one or two nulls.</param>
        /// <returns>The retrieved values, or a default value when sectionName or key is specified as
        /// null and no INI values were found, or when a specified value is not found in the file.</returns>
        /// <exception cref="ArgumentNullException">When filePath or defaultValue is null.</exception>
        private static string[] ReadIni(string filePath, string sectionName, string key, string defaultValue, int termNullCount)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath", "Please provide the path of an INI file to read.");
            }
            // The API takes a default string, so null is refused; an empty string is allowed.
            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue", "The default value for an INI string can be blank, but not null.");
            }
            // The default is trimmed before use, so a default that is returned has no surrounding
            // spaces.
            defaultValue = defaultValue.Trim();

            // The buffer starts at 261 characters plus room for the terminators: 262 for one
            // value, 263 for a list.
            int maxApiStrLen = termNullCount + MaxPathChars;
            char[] bufferString = new char[maxApiStrLen];
            int actualCharCount = GetPrivateProfileString(sectionName, key, defaultValue, bufferString, maxApiStrLen, filePath);
            // The last error is read right after each call, before any other call can overwrite
            // it.
            int errorCode = Marshal.GetLastWin32Error();
            // The API reports truncation by returning the buffer size minus the terminators, for
            // example 261 from a 262 buffer, so the buffer is doubled and the read retried until
            // the text fits.
            while (actualCharCount == (maxApiStrLen - termNullCount))
            {
                maxApiStrLen *= 2;
                bufferString = new char[maxApiStrLen];
                actualCharCount = GetPrivateProfileString(sectionName, key, defaultValue, bufferString, maxApiStrLen, filePath);
                errorCode = Marshal.GetLastWin32Error();
            }

            // If the file does not exist, the default alone is returned.
            if (errorCode == ErrorFileNotFound)
            {
                return (new string[] { defaultValue });
            }

            // The count includes the terminators, so MakeStrings can see where the list ends.
            return (MakeStrings(bufferString, actualCharCount + termNullCount));
        }

        /// <summary>
        /// We're hoping the API call has succeeded and done is work; from that we're expecting
        /// a character buffer filled with 1 or more strings separated by a null, with 2 nulls 
        /// signalling that there are no more strings.
        /// </summary>
        /// <param name="buffer">Result of one or more calls to a Win32 function that return
        /// zero or more null-terminated strings terminated by two (or sometimes one) nulls.</param>
        /// <param name="charCount">Character count returned by the Win32 API call.</param>
        /// <returns>Strings in the buffer with their nul terminators removed.</returns>
        private static string[] MakeStrings(char[] buffer, int charCount)
        {
            List<string> resultStrings = new List<string>();

            // 1. scan for null terminators
            int stringStart = 0;
            // Each null ends a string; a null right after the previous one, meaning an empty
            // string, ends the whole list.
            for (int index = 0; index < charCount; index++)
            {
                if (buffer[index] == '\0')
                {
                    // For example "a\0b\0\0" gives ["a","b"], and a buffer starting with a null
                    // gives an empty array.
                    if (index == stringStart)
                    {
                        return (resultStrings.ToArray());
                    }

                    // 2. out new string
                    string str = new string(buffer, stringStart, index - stringStart);
                    resultStrings.Add(str);
                    stringStart = index + 1;
                }
            }

            return (resultStrings.ToArray());
        }

        /// <summary>
        /// Write a value to an INI file, setting it, deleting the identified key= value pair,
        /// or deleting the section named.
        /// </summary>
        /// <param name="filePath">Path to the INI file.</param>
        /// <param name="sectionName">Name of the section in the INI file.</param>
        /// <param name="key">Key for which  wand value is to be set in the INI file,
        /// or null to delete the value from the section or delete the whole section.</param>
        /// <param name="value">Value to be set to the INI file, or
        /// null to remove the value from the key or to remove the whole section.</param>
        /// <exception cref="ArgumentNullException">When filePath or sectionName is null.</exception>
        /// <exception cref="Win32Exception">When the Win32 call fails.</exception>
        private static void WriteIni(string filePath, string sectionName, string key, string value)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath", "Please provide the path of an INI file to write.");
            }
            if (sectionName == null)
            {
                throw new ArgumentNullException("sectionName", "Please provide the name of the INI file [section] to write.");
            }
            if (value != null)
            {
                // Line feeds become spaces so a value stays on its one key= line in the file.
                value = value.Replace('\n', ' ');
            }

            // A return of zero means the write failed; the Win32 error code is read immediately
            // after.
            if (WritePrivateProfileString(sectionName, key, value, filePath) == 0)
            {
                int lastError = Marshal.GetLastWin32Error();
                Win32Exception win32Exception = new Win32Exception(lastError);
                string errorMessage = string.Format(
                    "Failed to write \"[{0}]{1}={2}\" in \"{3}\"{4}{4}{5}",
                    sectionName, key, value, filePath, Environment.NewLine, win32Exception.Message);
                // The thrown message adds the failing section, key, value and file to the system's
                // error text.
                throw new Win32Exception(lastError, errorMessage);
            }
        }

        #endregion
        #region Data members

        /// <summary>
        /// Initial size of the buffer for strings read through the Win32 API, before trailing nulls.
        /// </summary>
        private const int MaxPathChars = 261;

        /// <summary>
        /// Win32 error code reported when the INI file does not exist.
        /// </summary>
        private const int ErrorFileNotFound = 2;

        /// <summary>
        /// Full path to the INI file being manipulated.
        /// </summary>
        private string filePath;

        #endregion
    }
}

/*
 * Reads and writes SoftMotion values in option storage: the version in a project-scoped key, and
 * the profile directory and byte arrays in a machine-scoped key. It can also compute an MD5 hash
 * of a file. Getters open an existing subkey and return null when the key, or a value of the
 * expected type, is missing. Setters delete the value for null; otherwise they create the subkey
 * if needed and write the value.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SoftMotion
{
    internal static class OptionHelper
    {
        private static readonly string SUB_KEY = "{ADFBE88D-1C5C-459C-A64E-48BAB890FAA0}";
        private static readonly string SUB_KEY2 = "{251D7A6F-0947-4CBB-8A53-ED965D338661}";//has to be machine dependent
        private static readonly string VERSION_KEY = "SoftMotionVersion";
        private static readonly string PROFDIR_KEY = "SoftMotionProfiles"; 

        /// <summary>
        /// Opens the file read-only and hashes its whole content from the start, giving a 16-byte
        /// MD5 digest. A missing file throws from the FileStream constructor.
        /// </summary>
        public static byte[] ComputeMD5(string stPath)
        {
            using (System.IO.Stream fs = new System.IO.FileStream(stPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                if (fs==null)
                    return null;
                using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                {
                    fs.Seek(0, System.IO.SeekOrigin.Begin);
                    return md5.ComputeHash(fs);
                }
            }
        }

        public static byte[] GetByteArray(string stKey)
        {
            IOptionKey key = GetMachineOptionKey();
            if (key != null && key.HasValue(stKey, typeof(byte[])))
                return((byte[])key[stKey]);
            return null;
        }

        /// <summary>
        /// The version is stored as text, so 4.1 is written as "4.1" by SetSoftMotionVersion and
        /// parsed back. A stored value that Version.TryParse rejects yields null, just like a
        /// missing value.
        /// </summary>
        public static Version GetSoftMotionVersion()
        {
            IOptionKey key = GetProjectOptionKey();
            if (key != null && key.HasValue(VERSION_KEY, typeof(string)))
            {
                Version result;
                if (Version.TryParse((string)key[VERSION_KEY], out result))
                    return result;
                else
                    return null;
            }
            return null;
        }

        public static string GetProfileDirectory()
        {
            IOptionKey okey = GetMachineOptionKey();
            if (okey!=null && okey.HasValue(PROFDIR_KEY, typeof(string)))
            {
                return (string)okey[PROFDIR_KEY];
            }
            return null;
        }
        
        /// <summary>
        /// A null value only removes an existing byte array entry and never creates the key; any
        /// other value overwrites the entry.
        /// </summary>
        public static void SetByteArray(byte[] value, string stKey)
        {
            if (value == null)
            {
                IOptionKey key = GetMachineOptionKey();
                if (key != null && key.HasValue(stKey, typeof(byte[])))      
                    key.DeleteValue(stKey);
            }
            else
            {
                IOptionKey key = CreateMachineOptionKey();
                key[stKey] = value;
            }

        }
        
        public static void SetSoftMotionVersion(Version v)
        {
            if (v == null)
            {
                IOptionKey key = GetProjectOptionKey();
                if (key != null && key.HasValue(VERSION_KEY, typeof(string)))
                    key.DeleteValue(VERSION_KEY);
            }
            else
            {
                IOptionKey key = CreateProjectOptionKey();
                key[VERSION_KEY] = v.ToString();
            }
        }
        
        public static void SetProfileDirectory(string path)
        {
            if (path == null)
            {
                IOptionKey key = GetMachineOptionKey();
                if (key != null && key.HasValue(PROFDIR_KEY, typeof(string)))
                    key.DeleteValue(PROFDIR_KEY);
            }
            else
            {
                IOptionKey key = CreateMachineOptionKey();
                key[PROFDIR_KEY] = path;
            }
        }

        /// <summary>
        /// The Open helpers are used for reading and deleting, and every caller checks their result
        /// for null. The Create helpers are used only before writing.
        /// </summary>
        static IOptionKey GetProjectOptionKey()
        {
            return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Project).OpenSubKey(SUB_KEY);
        }

        static IOptionKey GetMachineOptionKey()
        {
            return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Machine).OpenSubKey(SUB_KEY2);
        }

        static IOptionKey CreateProjectOptionKey()
        {
            return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY);
        }

        static IOptionKey CreateMachineOptionKey()
        {
            return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Machine).CreateSubKey(SUB_KEY2);
        }

    }
}

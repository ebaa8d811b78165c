/*
 * Loads SoftMotion library profiles and keeps them current in a profile directory. Each profile is
 * an XML file ending in .smprofile that maps placeholder names to resolutions for one version.
 * SoftMotionProfileMgr takes that directory from an INI file or the option store. It copies
 * profiles dropped into the root folder's temp directory into it when their MD5 differs from the
 * stored one, and parses every file there into a SoftMotionProfile. Two FileSystemWatcherBatched
 * instances chain these steps: a change in temp triggers the copy, the copy changes the profile
 * directory, and that triggers a full rescan that swaps in a new list sorted by descending
 * version.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region Watcher (utility)

    /// <summary>
    /// Collapses bursts of file system events into one Changed notification. The first event of a
    /// burst starts a one-shot timer, events arriving while it runs are absorbed, and Changed fires
    /// once after the delay. With a 500 ms delay, a save that raises Created, Changed and Changed
    /// within 100 ms gives one notification about 500 ms after the first event.
    /// </summary>
    class FileSystemWatcherBatched : IDisposable
    {
        /// <summary>
        /// Raised from the timer's Elapsed handler, which runs on a thread pool thread rather than
        /// the thread that created the watcher.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        public FileSystemWatcherBatched (string stPath, string stFilter, int delayMillis)
        {
            m_watcher = new FileSystemWatcher(stPath, stFilter);
            // File name, size and last-write changes are watched, so a rename, a copy or a rewrite
            // of a matching file all count as a change.
            m_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
            m_watcher.Changed += OnChanged;
            m_watcher.Created += OnChanged;
            m_watcher.Renamed += OnChanged;
            m_watcher.Deleted += OnChanged;
            m_watcher.EnableRaisingEvents = true;

            m_timer = null;
            m_delayMillis = delayMillis;
        }

        /// <summary>
        /// Stops both the watcher and a pending timer; a burst that is still waiting is dropped
        /// without raising Changed.
        /// </summary>
        public void Dispose ()
        {
            if (m_watcher != null)
            {
                m_watcher.Dispose();
                m_watcher = null;
            }

            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }
        }


        private void OnChanged (object sender, FileSystemEventArgs e)
        {
            // Only the first event of a burst creates a timer; while m_timer is set, further
            // events are ignored because the pending notification covers them.
            if (m_timer == null)
            {
                m_timer = new System.Timers.Timer(m_delayMillis);
                // AutoReset false makes the timer fire once, so each burst yields one Elapsed
                // call.
                m_timer.AutoReset = false;
                m_timer.Interval = m_delayMillis;
                m_timer.Elapsed += OnTimer;
                m_timer.Enabled = true;
            }
        }

        private void OnTimer (object sender, System.Timers.ElapsedEventArgs e)
        {
            // Clearing m_timer before raising the event lets events that happen during or after
            // the handler start a new burst.
            m_timer.Dispose();
            m_timer = null;
            
            RaiseChanged();
        }

        private void RaiseChanged ()
        {
            Changed(this, EventArgs.Empty);
        }


        private FileSystemWatcher m_watcher;
        private System.Timers.Timer m_timer;
        private int m_delayMillis;
    }

    #endregion

    #region Data Classes

    /// <summary>
    /// Holds one parsed profile file: its file name, the version it applies to and its placeholder
    /// entries, all required and set once in the constructor.
    /// </summary>
    [DebuggerDisplay("{Filename} ({Version})")]
    class SoftMotionProfile
    {
        public string Filename { get; private set; }
        public Version Version { get; private set; }
        public IDictionary<string, SMProfileEntry> Entries { get; private set; }

        public SoftMotionProfile (string stFilename, Version v, IDictionary<string, SMProfileEntry> entries)
        {
            if (stFilename == null || v == null || entries == null)
                throw new ArgumentNullException();
            Filename = stFilename;
            Version = v;
            Entries = entries;
        }
    }

    [DebuggerDisplay("{DebugString}")]
    class SMProfileEntry
    {
        public string Resolution { get; private set; }
        public bool InsertToplevel { get; private set; }

        /// <summary>
        /// A blank resolution is rejected; LoadProfile already filters blank text out before
        /// calling this.
        /// </summary>
        public SMProfileEntry (string stResolution, bool bInsertToplevel)
        {
            if (string.IsNullOrWhiteSpace(stResolution))
                throw new ArgumentException();

            Resolution = stResolution;
            InsertToplevel = bInsertToplevel;
        }

        /// <summary>
        /// Feeds the DebuggerDisplay attribute, appending a marker when InsertToplevel is set.
        /// </summary>
        public string DebugString
        {
            get
            {
                if (InsertToplevel)
                    return $"{Resolution} (InsertToplevel)";
                else
                    return Resolution;
            }
        }
    }

    #endregion
    

    #region Manager implementation

    /// <summary>
    /// Owns the profile directory, the list of loaded profiles and the watchers that refresh it,
    /// and implements the version-manager interface by delegating the current version to
    /// SoftMotionVersion.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{D20E2EB5-57EE-4173-A022-C86F0A6EAC84}")]
    class SoftMotionProfileMgr : ISoftMotionProfileMgr2
    {
        /// <summary>
        /// The directory profiles are read from; the archive category combines archive item ids
        /// with it to locate profile files.
        /// </summary>
        internal string ProfileBasePath
        {
            get { return m_profileDir; }
        }

        // Be aware: This list is accessed by multiple threads. Use interlocked assignment to avoid blocking!
        internal IList<SoftMotionProfile> Profiles
        {
            get { return m_profiles; }
        }

        /// <summary>
        /// Returns the newest profile whose version does not exceed v, or null when v is null or
        /// every profile is newer. With profiles 3.5, 3.4 and 3.3, v = 3.4.2 yields 3.4 (a two-part
        /// 3.4 compares lower than 3.4.2), and v = 3.2 yields null.
        /// </summary>
        internal SoftMotionProfile FindMatchingProfile (Version v)
        {
            SoftMotionProfile match = null;
            if (v != null)
            {
                // profiles are sorted descending -> first one not newer than v
                foreach (var p in m_profiles)
                {
                    // foreach evaluates m_profiles once, so a rescan that swaps the list meanwhile
                    // does not affect this loop.
                    if (p.Version <= v)
                    {
                        match = p;
                        break;
                    }
                }
            }
            return match;
        }


        /// <summary>
        /// The directory must be known and exist before profiles are copied in, and the copy runs
        /// before the first scan so profiles waiting in temp are part of the initial list.
        /// </summary>
        public SoftMotionProfileMgr ()
        {
            GetProfileDir();

            // A failure to create the directory is logged and construction continues.
            if (!Directory.Exists(m_profileDir))
            {
                try
                {
                    Directory.CreateDirectory(m_profileDir);
                }
                catch (Exception ex)
                {
                    Log($"Error creating profile directory: {ex.Message}");
                }
            }

            string stSourceDir = GetSourceDir();
            // GetSourceDir returns an empty string for a missing temp directory, which fails this
            // check, so no copy is made and no source watcher is created.
            if (Directory.Exists(stSourceDir))
            {
                MoveProfileToProfileDir(stSourceDir, m_profileDir);

                m_watchSource = new FileSystemWatcherBatched(stSourceDir, "*.smprofile", 500);
                m_watchSource.Changed += OnSrcChanged;
            }

            m_profiles = CollectProfiles(m_profileDir);

            // Watches the profile directory itself, so both copies made by OnSrcChanged and files
            // edited there directly lead to a rescan 500 ms after the first event of a burst.
            m_watchProfiles = new FileSystemWatcherBatched(m_profileDir, "*.smprofile", 500);
            m_watchProfiles.Changed += OnProfilesChanged;

            // The static version event is forwarded through OnVersionChanged to this instance's
            // VersionChanged.
            SoftMotionVersion.VersionChanged += OnVersionChanged;
        }

        private void OnProfilesChanged (object sender, EventArgs e)
        {
            // Rebuilds the whole list and replaces the reference in one assignment instead of
            // editing the old list, which other threads may still be reading.
            m_profiles = CollectProfiles(m_profileDir);
        }

        private void OnSrcChanged (object sender, EventArgs e)
        {
            MoveProfileToProfileDir(GetSourceDir(), m_profileDir);
        }

        /// <summary>
        /// Chooses the profile directory in this order: the "SoftMotion Profiles" entry in
        /// RepositoryLocations.ini; then the directory from the option store; then
        /// CommonApplicationData combined with the product path component and SoftMotion. save
        /// stays true only when the INI entry was found. Only then is the option store updated,
        /// with the INI value or, if that value was null, the computed default.
        /// </summary>
        private void GetProfileDir ()
        {
            bool save = true;
            try
            {
                string configPath = Path.Combine(Path.Combine(ComponentManager.Singleton.RootFolder, "Settings"), "RepositoryLocations.ini");

                IniFile file = new IniFile();
                file.Load(configPath);

                // The section named after APEnvironment.ProfileName wins; the Default section is
                // read only when that section is missing.
                IniSection section = file?.ReadSection(APEnvironment.ProfileName);
                if (section == null)
                    section = file?.ReadSection("Default");

                IniSectionEntry entry = section?.GetSectionEntry("SoftMotion Profiles");
                if (entry != null)
                {
                    m_profileDir = entry.GetValue();
                }
                else
                {
                    save = false;
                    m_profileDir = OptionHelper.GetProfileDirectory();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Error during determination of profile directory: {ex.Message}", "SoftMotion");
                // An INI file that cannot be read falls back to the option store, as a missing
                // entry does.
                if (save)
                {
                    save = false;
                    m_profileDir = OptionHelper.GetProfileDirectory();
                }
            }
            finally
            {
                // Runs after every branch, so an option store that also returns null still yields
                // a usable path.
                if (m_profileDir == null)
                {
                    const Environment.SpecialFolder sf = Environment.SpecialFolder.CommonApplicationData;
                    m_profileDir = Path.Combine(Environment.GetFolderPath(sf), ((IEngine3)APEnvironment.Engine).OEMCustomization.ProductPathComponent, "SoftMotion");
                }

                if (save)
                {
                    try
                    {
                        OptionHelper.SetProfileDirectory(m_profileDir);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Error saving profile directory: {ex.Message}", "SoftMotion");
                    }
                }
            }
        }

        /// <summary>
        /// Profiles dropped into the temp folder under the root folder are the source for copying;
        /// an empty string signals that the folder is missing.
        /// </summary>
        private static string GetSourceDir ()
        {
            string stDir = Path.Combine(ComponentManager.Singleton.RootFolder, "temp");
            if (!Directory.Exists(stDir))
            {
                Log($"Path '{stDir}' does not exist");
                return "";
            }

            return stDir;
        }

        /// <summary>
        /// Copies each .smprofile file from the source into the profile directory unless an
        /// unchanged copy is already there; the source file stays in place. The MD5 of the last
        /// copied version is stored in the options under the file name. An edited source is
        /// therefore copied again, while an unchanged one is skipped on every later call.
        /// </summary>
        private static void MoveProfileToProfileDir (string stSourceDir, string stProfileDir)
        {
            if (!Directory.Exists(stSourceDir))
                return;

            foreach (var stProfilePath in Directory.EnumerateFiles(stSourceDir, "*.smprofile"))
            {
                var stFilename = Path.GetFileName(stProfilePath);
                var stDestPath = Path.Combine(stProfileDir, stFilename);

                try
                {
                    var newMD5 = OptionHelper.ComputeMD5(stProfilePath);

                    var storedMD5 = default(byte[]);
                    // The stored hash is consulted only when the destination exists, so a deleted
                    // destination is copied again even if its hash is still stored.
                    if (File.Exists(stDestPath))
                        storedMD5 = OptionHelper.GetByteArray(stFilename);

                    bool bCopyNeeded = storedMD5 == null || !Enumerable.SequenceEqual(newMD5, storedMD5);
                    if (bCopyNeeded)
                    {
                        // File.Copy without the overwrite flag fails on an existing target, hence
                        // the delete first.
                        if (File.Exists(stDestPath))
                            File.Delete(stDestPath);

                        File.Copy(stProfilePath, stDestPath);
                        // The hash is stored only after a successful copy, so a failed copy is
                        // retried on the next change.
                        OptionHelper.SetByteArray(newMD5, stFilename);
                    }
                }
                catch (Exception ex)
                {
                    // A failure affects only this file; the loop continues with the next one.
                    Log($"Error copying SoftMotion profile to '{stDestPath}': {ex.Message}");
                }
            }
        }

        private static void Log (string stMsg)
        {
            Trace.WriteLine($"[{DateTime.Now.ToString("HH:mm:ss.fff")}] {stMsg}", "SoftMotion");
        }


        /// <summary>
        /// Parses every .smprofile file into a profile keyed by version, skipping unreadable files
        /// and duplicate versions. Returns the profiles sorted from highest to lowest version; a
        /// missing directory gives an empty list.
        /// </summary>
        private static IList<SoftMotionProfile> CollectProfiles (string stProfileDir)
        {
            if (!Directory.Exists(stProfileDir))
            {
                Log($"Path '{stProfileDir}' does not exist, can't collect SoftMotion-profiles");
                return new List<SoftMotionProfile>();
            }

            var profiles = new Dictionary<Version, SoftMotionProfile>();

            Log($"Scanning '{stProfileDir}' for SoftMotion profiles ...");

            // read all files with extension .smprofile
            foreach (var stFilePath in Directory.EnumerateFiles(stProfileDir, "*.smprofile"))
            {
                Log($"Reading file '{Path.GetFileName(stFilePath)}' ...");
                string stError;

                try
                {
                    using (var fs = new FileStream(stFilePath, FileMode.Open, FileAccess.Read))
                    {
                        var profile = LoadProfile(Path.GetFileName(stFilePath), fs, out stError);
                        if (profile == null)
                        {
                            Log($"Error reading SoftMotion profile '{stFilePath}': {stError}");
                            continue;
                        }

                        // For equal versions the first file enumerated wins, and
                        // Directory.EnumerateFiles does not guarantee an order. Version equality
                        // compares all parts, so "3.4" and "3.4.0" are different keys and both
                        // load.
                        if (profiles.ContainsKey(profile.Version))
                        {
                            Log($"Ignoring profile {profile.Filename}, version {profile.Version} " +
                                $"already exists from profile {profiles[profile.Version].Filename}.");
                            continue;
                        }

                        Log($"Adding version {profile.Version} with {profile.Entries.Count} entries.");

                        profiles.Add(profile.Version, profile);
                    }
                }
                catch (Exception ex)
                {
                    Log($"Error reading SoftMotion profile '{stFilePath}': {ex.Message}");
                }
            }

            return Fun.Sorted<SoftMotionProfile>(CompareProfiles, profiles.Values);
        }

        static int CompareProfiles (SoftMotionProfile p1, SoftMotionProfile p2)
        {
            // sort descending -> highest version first
            return p2.Version.CompareTo(p1.Version);
        }


        /// <summary>
        /// Expects a LibraryProfile root with a parseable Version attribute. It returns null with a
        /// message for an empty stream, a wrong root or a bad version; malformed XML throws from
        /// Load. Each Resolution child with a PlaceholderName attribute and non-blank text becomes
        /// an entry, and other children are ignored. For example, PlaceholderName="A" with
        /// InsertToplevel="true" and text "Lib, 1.0" yields entry A with that text and
        /// InsertToplevel set.
        /// </summary>
        private static SoftMotionProfile LoadProfile (string stFilename, Stream stream, out string stErrorMsg)
        {
            if (stream == null || stream.Length == 0)
            {
                stErrorMsg = "Empty stream";
                return null;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(stream);

            XmlElement root = xmlDoc.DocumentElement;

            if (root == null || root.Name != "LibraryProfile" || !root.HasAttribute("Version"))
            {
                stErrorMsg = "Wrong root element or missing Version attribute";
                return null;
            }

            var stVersion = root.GetAttribute("Version");
            if (!Version.TryParse(stVersion, out Version profileVersion))
            {
                stErrorMsg = $"Invalid version: '{stVersion}'";
                return null;
            }

            var entries = CreateEmptyDict();

            foreach (object child in root.ChildNodes)
            {
                var el = child as XmlElement;

                if (el != null && el.Name == "Resolution" && el.HasAttribute("PlaceholderName") && !string.IsNullOrWhiteSpace(el.InnerText))
                {
                    string stPlaceholder = el.GetAttribute("PlaceholderName");
                    string sValue = el.InnerText;
                    bool bInsertToplevel;
                    // Any value other than TRUE in some casing, including an empty one, leaves
                    // InsertToplevel false.
                    if (el.HasAttribute("InsertToplevel"))
                        bInsertToplevel = el.GetAttribute("InsertToplevel").Equals("TRUE", StringComparison.InvariantCultureIgnoreCase);
                    else
                        bInsertToplevel = false;

                    // The indexer lets a later Resolution for the same placeholder, compared
                    // case-insensitively, replace an earlier one.
                    entries[stPlaceholder] = new SMProfileEntry(sValue, bInsertToplevel);
                }
            }

            stErrorMsg = "";
            return new SoftMotionProfile(stFilename, profileVersion, entries);
        }

        private static IDictionary<string, SMProfileEntry> CreateEmptyDict ()
        {
            // Case-insensitive keys make placeholder lookups in PlaceholderResolution ignore case.
            return new Dictionary<string, SMProfileEntry>(StringComparer.InvariantCultureIgnoreCase);
        }
        
        /// <summary>
        /// Goes through the global manager rather than this instance and does nothing when no
        /// version is available.
        /// </summary>
        public void SetNewestVersion ()
        {
            var versions = APEnvironment.SoftMotionProfileMgr.AvailableVersions;
            if (!Fun.IsEmpty<Version>(versions))
                APEnvironment.SoftMotionProfileMgr.CurrentVersion = Fun.First<Version>(versions);
        }

        #region ISoftMotionProfileMgr Members

        /// <summary>
        /// The first available version, which is the highest because Profiles is sorted
        /// descending; null without profiles.
        /// </summary>
        public Version GetNewestVersion ()
        {
            var versions = AvailableVersions;
            return Fun.IsEmpty<Version>(versions) ? null : Fun.First<Version>(versions);
        }

        public Version IncompatibleVersion { get; set; }

        #endregion

        #region ISoftMotionProfileMgr2 Members

        /// <summary>
        /// Not stored in the manager: reads and writes the version held in the options through
        /// SoftMotionVersion, so setting it runs that class's save, notify and clean steps.
        /// </summary>
        public Version CurrentVersion
        {
            get { return SoftMotionVersion.GetVersion(); }
            set { SoftMotionVersion.SetVersion(value); }
        }

        public IEnumerable<Version> AvailableVersions
        {
            get { return Fun.Unique<Version>(Fun.Map<SoftMotionProfile, Version>(p => p.Version, Profiles)); }
        }

        public event EventHandler<SoftMotionVersionChangeEventArgs> VersionChanged;

        /// <summary>
        /// Forwards the static event with its original sender, which is null when raised by
        /// SoftMotionVersion.RaiseVersionChanged.
        /// </summary>
        private void OnVersionChanged (object sender, SoftMotionVersionChangeEventArgs e)
        {
            VersionChanged?.Invoke(sender, e);
        }

        #endregion


        // Be aware: This list is accessed by multiple threads. Use interlocked assignment to avoid blocking!
        private IList<SoftMotionProfile> m_profiles;

        private string m_profileDir;

        /// <summary>
        /// m_watchSource stays null when the temp folder did not exist at construction.
        /// </summary>
        private FileSystemWatcherBatched m_watchSource, m_watchProfiles;
    }
    #endregion
}

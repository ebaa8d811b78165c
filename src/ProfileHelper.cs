/*
 * Connects the loaded SoftMotion profiles to the rest of the environment. PlaceholderResolution
 * answers library placeholder queries from the profile that matches the current SoftMotion
 * version. The project archive category saves profile files into archives and extracts them back
 * into the profile directory. SoftMotionPLCSettings classifies a device's SoftMotion status.
 * SoftMotionVersion keeps the current version in the options; changing it persists the project
 * options, notifies listeners and runs the CleanAll command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.DeviceObject;
using System.Xml.Serialization;
using PELTELOR.ElreVia.LibraryLoader;
using System.IO;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using System.Security.Cryptography;
using PELTELOR.ElreVia.WorkspaceObject;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region Resolution

    /// <summary>
    /// Second-level resolver that maps a placeholder name to the resolution from the profile
    /// matching the current version.
    /// </summary>
    [TypeGuid("{A66747CE-9511-442A-B75A-845692108695}")]
    class PlaceholderResolution : ISecondLevelPlaceholderResolution2
    {

        /// <summary>
        /// Answers only when the default resolver was the first level and a current version is set.
        /// It returns null otherwise, and when no profile matches or the profile lacks the name.
        /// With current version 3.4.2 and a profile 3.4 containing placeholder X, X's resolution is
        /// returned and the info text names 3.4, the profile's version rather than the current one.
        /// The default namespace is always null.
        /// </summary>
        public string ResolvePlaceholder (ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName,
                                   string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo)
        {
            stDefaultNamespace = null;
            stResolutionInfo = null;
            if (typeGuidFirstLevelResolver != APEnvironment.LibraryLoader.DefaultPlaceholderResolverTypeGuid || stPlaceholderName == null)
                return null;
            Version v = SoftMotionVersion.GetVersion();
            if (v == null)
                return null;
            SoftMotionProfileMgr mgr = (SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr;
            SoftMotionProfile profile = mgr.FindMatchingProfile(v);
            if (profile != null)
            {
                // The lookup ignores case because profile dictionaries are built with a
                // case-insensitive comparer.
                if (profile.Entries.TryGetValue(stPlaceholderName, out SMProfileEntry res))
                {
                    stResolutionInfo = string.Format(Strings.ResolutionInfo_SoftMotion_1, profile.Version);
                    return res.Resolution;
                }
            }
            return null;
        }

        /// <summary>
        /// Same resolution, discarding the info text.
        /// </summary>
        public string ResolvePlaceholder (ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName,
                                   string stDefaultLibrary, out string stDefaultNamespace)
        {
            return this.ResolvePlaceholder(tarset, typeGuidFirstLevelResolver, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace, out _);
        }
    }

    #endregion
    
    #region ProjectArchive

    /// <summary>
    /// Exposes each loaded profile file as a project archive item whose id is its file name within
    /// the profile directory.
    /// </summary>
    [TypeGuid("{2B46A199-D6AB-4EEA-9C9C-6E2799CBC00A}")]
    public class ProjectArchiveCategorySoftMotionProfile : IProjectArchiveCategory3
    {
        #region IProjectArchiveCategory2 Members

        public string Name
        {
            get { return Strings.ProjectArchvieCategory_Name;  }
        }

        public string Description
        {
            get { return Strings.ProjectArchvieCategory_Desc; }
        }

        /// <summary>
        /// Ids are the file names of all profiles in the manager's list at call time.
        /// </summary>
        public IEnumerable<string> GetArchiveItemIds (int nProjectHandle)
        {
            var mgr = (SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr;

            return Fun.Map<SoftMotionProfile, string>(p => p.Filename, mgr.Profiles);
        }

        /// <summary>
        /// Falls back to the raw id when no loaded profile has that file name, for example after
        /// the file was removed and the list rescanned.
        /// </summary>
        public string GetArchiveItemDisplayName (string stArchiveItemId)
        {
            var mgr = (SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr; 
            var profile = Fun.Find<SoftMotionProfile>(p_ => p_.Filename == stArchiveItemId, mgr.Profiles);

            if (profile != null)
                return string.Format(Strings.ProjectArchiveItem_DisplayName_2, profile.Version, profile.Filename);
            else
                return stArchiveItemId;
        }

        /// <summary>
        /// Copies the file's raw bytes into the archive stream; a missing file makes the FileStream
        /// constructor throw to the caller.
        /// </summary>
        public void SaveArchiveItem (int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            var mgr = (SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr;

            using (var fs = new FileStream(Path.Combine(mgr.ProfileBasePath, stArchiveItemId), FileMode.Open, FileAccess.Read))
            {
                fs.CopyTo(stream);
            }
        }

        /// <summary>
        /// Refuses ids that would resolve outside the profile directory, such as
        /// "..\other.smprofile", by returning false.
        /// </summary>
        public bool ExtractArchiveItem (string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            var mgr = (SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr;

            var stPath = Path.Combine(mgr.ProfileBasePath, stArchiveItemId);
            if (!IsInsideFolder(mgr.ProfileBasePath, stPath))
                return false;
            return this.ExtractArchiveItemIntern (stPath, stArchiveItemId, stream, notifyHandler);
        }

        /// <summary>
        /// Appends a separator to the normalized base, so a base of C:\Prof becomes C:\Prof\ and
        /// does not accept C:\Profiles\a.smprofile. The comparison ignores case, and an empty base
        /// means the current directory.
        /// </summary>
        private static bool IsInsideFolder (string stBaseDir, string stPath)
        {
            string stBase = string.IsNullOrEmpty(stBaseDir) ? Directory.GetCurrentDirectory() : stBaseDir;
            string stFullBase = Path.GetFullPath(stBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string stFullPath = Path.GetFullPath(stPath);
            return stFullPath.StartsWith(stFullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// When the target exists, the incoming stream is read completely first: identical bytes
        /// count as AlreadyExists without asking, and different bytes prompt the handler. Returns
        /// true when the file was written or already matched, and false on Cancel or any other
        /// answer.
        /// </summary>
        public bool ExtractArchiveItemIntern (string stFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            PromptOverwriteResult option = PromptOverwriteResult.Overwrite;
            var bOverwrite = File.Exists(stFilePath);
            var oldData = new byte[0];
            var newData = new byte[0];
            if (bOverwrite)
            {
                oldData = File.ReadAllBytes(stFilePath);
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    newData = ms.ToArray();
                }
                if (Enumerable.SequenceEqual(oldData, newData))
                    option = PromptOverwriteResult.AlreadyExists;
                else
                    option = notifyHandler.PromptOverwrite(stArchiveItemId, null);
            }

            switch (option)
            {
                case PromptOverwriteResult.Overwrite:
                    // An existing file is truncated and filled from newData because the stream was
                    // already consumed into it; a new file is created and filled straight from the
                    // stream.
                    FileMode mode = bOverwrite ? FileMode.Truncate : FileMode.Create;
                    using (var fs = new FileStream(stFilePath, mode, FileAccess.Write))
                    {
                        if (bOverwrite)
                        {
                            fs.Write(newData, 0, newData.Length);
                        }
                        else
                        {
                            stream.CopyTo(fs);
                        }
                    }
                    return true;

                case PromptOverwriteResult.AlreadyExists:
                    return true;

                case PromptOverwriteResult.Cancel:
                default:
                    return false;
            }
        }

        public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
        {
        }

        /// <summary>
        /// When saving, only the profile whose version equals the current version is preselected;
        /// when extracting, every item is.
        /// </summary>
        public bool IsArchiveItemSelectedByDefault (string stArchiveItemId, bool saveArchive)
        {
            if (saveArchive)
            {
                var mgr = (SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr;
                var profile = Fun.Find<SoftMotionProfile>(p_ => p_.Filename == stArchiveItemId, mgr.Profiles);
                // Version equality is exact here, so a current version 3.4.2 does not preselect a
                // profile 3.4 even though FindMatchingProfile would choose it.
                return profile != null && profile.Version == SoftMotionVersion.GetVersion();
            }

            return SelectByDefault;
        }

        public bool HandleArchiveItemSelectionChanging (string archiveItemId, bool selecting, bool saveArchive)
        {
            return true;
        }

        public void HandleArchiveItemSelectionChanged (string archiveItemId, bool selected, bool saveArchive)
        {
        }

        public bool SelectByDefault
        {
            get { return true; }
        }


        /// <summary>
        /// Extraction goes to the profile directory whatever repository paths are passed.
        /// </summary>
        public bool ExtractArchiveItem(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            return this.ExtractArchiveItem(stProjectFilePath, stArchiveItemId, stream, notifyHandler);
        }

        public void FinishArchiveItems(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string[] stArchiveItemIds)
        {
            this.FinishArchiveItems(stProjectFilePath, stArchiveItemIds);
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Decides whether SoftMotion applies to a device, with GetStatus doing the classification for
    /// both public checks.
    /// </summary>
    [TypeGuid("{EE0F5674-239E-4E87-8400-BE2DCC15AADB}")]
    class SoftMotionPLCSettings : ISoftMotionPLCSettings
    {
        public const int MOTION_DEVICE_TYPE = 0x1006;

        #region Version-specific

        public bool IsSoftMotionEnabled (IDeviceObject5 dev)
        {
            return IsSoftMotionEnabledS(dev);
        }

        public bool IsSoftMotionDisabled (IDeviceObject5 dev)
        {
            return IsSoftMotionDisabledS(dev);
        }

        /// <summary>
        /// Checks in a fixed order. A device of type MOTION_DEVICE_TYPE, or a SoftMotion target
        /// setting of 1, makes it a MotionPLC. Otherwise any disable hook makes it Disabled, then a
        /// non-null CH.FindGeneralAxisPoolDevice result makes it Enabled, and otherwise it is
        /// Possible. Because of this order, a MotionPLC is never reported as Disabled, whatever the
        /// hooks say.
        /// </summary>
        public static ESoftMotionPLCStatus GetStatus (IDeviceObject5 dev)
        {
            if (dev == null)
                throw new ArgumentNullException("dev");

            IDeviceIdentification devid = dev.DeviceIdentificationNoSimulation;

            if (devid.Type == MOTION_DEVICE_TYPE || IsSoftMotionEnabledByTargetSetting(devid))
                return ESoftMotionPLCStatus.MotionPLC;

            if (CheckDisableSoftMotionHook(dev))
                return ESoftMotionPLCStatus.Disabled;

            if (HasGeneralAxisPool(dev))
                return ESoftMotionPLCStatus.Enabled;

            return ESoftMotionPLCStatus.Possible;
        }

        /// <summary>
        /// A device without target settings, or without the registered setting, counts as not
        /// enabled by target setting.
        /// </summary>
        private static bool IsSoftMotionEnabledByTargetSetting (IDeviceIdentification devid)
        {
            ITargetSettings ts = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(devid);
            if (ts == null)
                return false;

            IRegisteredTargetSetting reg = LocalTargetSettings.SoftMotion;
            if (reg == null)
                return false;

            return reg.GetIntValue(ts) == 1;
        }

        private static bool CheckDisableSoftMotionHook (IDeviceObject5 dev)
        {
            // A hook that throws is treated as not disabling, and the remaining hooks are still
            // asked.
            foreach (ISoftMotionDisableHook hook in APEnvironment.SoftMotionDisableHooks)
            {
                try
                {
                    if (hook.IsSoftMotionDisabled(dev))
                        return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        private static bool HasGeneralAxisPool(IDeviceObject dev)
        {
            return CH.FindGeneralAxisPoolDevice(dev) != null;
        }

        /// <summary>
        /// MotionPLC and Enabled both count as enabled; Possible and Disabled do not.
        /// </summary>
        internal static bool IsSoftMotionEnabledS(IDeviceObject5 dev)
        {
            ESoftMotionPLCStatus s = GetStatus(dev);
            return s == ESoftMotionPLCStatus.MotionPLC || s == ESoftMotionPLCStatus.Enabled;
        }

        internal static bool IsSoftMotionDisabledS(IDeviceObject5 dev)
        {
            return GetStatus(dev) == ESoftMotionPLCStatus.Disabled;
        }

        #endregion
    }

    #region Version-specific helper functions

    /// <summary>
    /// Static home of the current SoftMotion version, which is kept in the option store, and of the
    /// steps that follow a change.
    /// </summary>
    static class SoftMotionVersion
    {
        static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{6470a90f-b7cb-43ac-9ae5-94b2338b4573}");

        /// <summary>
        /// Acts only when the version differs and a primary project is open. The steps run in
        /// order: store the option, write the options into the workspace object, notify listeners,
        /// then force the clean. Handlers therefore already see the new version before CleanAll
        /// runs.
        /// </summary>
        internal static void SetVersion (Version vNew)
        {
            Version vOld = GetVersion();
            if (vNew != vOld && APEnvironment.Engine.Projects.PrimaryProject != null)
            {
                OptionHelper.SetSoftMotionVersion(vNew);
                SaveProjectOptions();

                RaiseVersionChanged(vOld, vNew);

                CleanAll();
            }
        }

        internal static Version GetVersion ()
        {
            return OptionHelper.GetSoftMotionVersion();
        }
        
        internal static event EventHandler<SoftMotionVersionChangeEventArgs> VersionChanged;

        /// <summary>
        /// The sender is always null.
        /// </summary>
        internal static void RaiseVersionChanged (Version vOld, Version vNew)
        {
            if (VersionChanged != null)
                VersionChanged(null, new SoftMotionVersionChangeEventArgs(vOld, vNew));
        }

        /// <summary>
        /// Executes a GenericCommand "CleanAll" if possible.
        /// Handles both command manager implementations
        /// </summary>
        internal static void CleanAll ()
        {
            ICommandManager2 cmdm2 = APEnvironment.Engine.CommandManager as ICommandManager2;
            if (cmdm2 != null)
            {
                // Both paths pass --force; when the fallback command cannot be created, nothing is
                // executed.
                cmdm2.ExecuteCommand(APEnvironment.CleanAllCommandTypeGuid, new string[] { "--force" });
            }
            else
            {
                IStandardCommand cmd = APEnvironment.CreateCleanAllCommand();
                if (cmd != null)
                {
                    cmd.ExecuteBatch(new string[] { "--force" });
                }
            }
        }

        /// <summary>
        /// Stores the project options right now, so they are not lost, if the building is aborted by an exception.
        /// </summary>
        internal static void SaveProjectOptions ()
        {
            // The workspace object is resolved before the try, so OH.Commit in the finally runs on
            // it even when serializing the options throws.
            var ws = OH.ResolveW<IWorkspaceObject>(APEnvironment.Engine.Projects.PrimaryProject.Handle, GUID_WORKSPACEOBJECT);
            try
            {
                using (ChunkedMemoryStream cms = new ChunkedMemoryStream())
                {
                    // The whole option storage is serialized, and its bytes become the workspace
                    // object's OptionData.
                    APEnvironment.OptionStorage.Save(0, cms);
                    cms.Close();
                    ws.OptionData = cms.ToArray();
                }
            }
            finally
            {
                OH.Commit(ws);
            }
        }

        
    }

    #endregion
}

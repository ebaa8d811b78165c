/*
 * Keeps SoftMotion library placeholders and axis pool devices in step with root devices and with
 * the selected SoftMotion version. DependencyBag asks the component model to fill its provider
 * properties. DeviceUpdate handles object-added, version-changed and device update events.
 * DeviceMgr_DeviceUpdating saves a root device's axis pool devices and status, and
 * DeviceMgr_DeviceUpdated adds them back under the right pool. Library placeholders in motion
 * applications are loaded or unloaded when the device gains or loses motion libraries, when the
 * version changes, or when a library manager is inserted.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorSoftMotion;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region class DependencyBag
    /// <summary>
    /// Holds service providers that are filled by attribute-driven injection. The constructor
    /// passes the instance and its runtime type, so the attributes on the properties below are
    /// read. The private setters are not written anywhere else in this class.
    /// </summary>
    internal class DependencyBag : IDependencyInjectable
    {
        public DependencyBag()
        {
            Core.ComponentModel.ComponentModel.Singleton.InjectDependencies(this, GetType());
        }

        /// <summary>
        /// Intentionally does nothing: the injected providers are used exactly as injection set
        /// them.
        /// </summary>
        public void InjectionComplete()
        {
            
        }

        #region Injected Dependencies
        [InjectActiveProfile]
        public IProfileInformation ProfileInformation { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.Objects.IObjectManager8> ObjectMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.Messages.IMessageStorage> MessageStorageProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.IEngine10> EngineProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.LanguageModel.ICompilerVersionManager6> CompilerVersionMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.Options.IOptionStorage> OptionStorageProvider { get; private set; }

        /// <summary>
        /// Specific-instance providers select one implementation by the given type GUID instead of
        /// the shared single instance. The static editor provider below is the only one of these
        /// marked shared.
        /// </summary>
        [InjectSpecificInstance("{024a0dc9-987d-42be-add4-5775c60d128a}")]
        public ISingleInstanceProvider<Core.Commands.IStandardCommand> CleanAllCommandProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<LibManObject.ILibraryLoader12> LibraryLoaderProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<DeviceObject.IDeviceManager> DeviceMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ISoftMotionProfileMgr2> SoftMotionProfileMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.TargetSettings.ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.TargetSettings.ITargetSettingsProvider> TargetSettingsProviderProvider { get; private set; }

        [InjectMultipleInstances(Shared = true, Optional = true)]
        public ISharedMultipleInstancesProvider<ISoftMotionDisableHook> SoftMotionDisableHooksProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<Core.IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

        [InjectSpecificInstance("{84d12aa5-3225-473b-9df6-18af40889bdf}")]
        public ISingleInstanceProvider<Core.Objects.IObjectFactory> DeviceObjectFactoryProvider { get; private set; }

        [InjectSpecificInstance("{C3D82A8D-DB08-49bc-8EDB-B2381E391579}", Shared = true)]
        public ISharedSingleInstanceProvider<IStaticSoftMotionEditor4> StaticSoftMotionEditorProvider { get; private set; }
        #endregion
    }
    #endregion
    #region monitor class DeviceUpdate
    /// <summary>
    /// Keeps state between the paired DeviceUpdating and DeviceUpdated notifications for one root
    /// device. The other handlers work only on their event arguments.
    /// </summary>
    internal class DeviceUpdate
    {
        #region fields
        /// <summary>
        /// Snapshot of the root PLC's axis pool devices. It is filled in DeviceMgr_DeviceUpdating,
        /// and FinalizeUpdate adds the devices back and then empties the list.
        /// </summary>
        readonly System.Collections.Generic.List<DeviceObject.IDeviceObject> m_allPoolDevices;
        /// <summary>
        /// Status of the root PLC before the update. DeviceMgr_DeviceUpdated compares it with the
        /// new status, and FinalizeUpdate resets it to Disabled.
        /// </summary>
        ESoftMotionPLCStatus m_SMStatusBeforeUpdate;
        #endregion fields

        #region constructor
        /// <summary>
        /// Connects this instance to object-added, device-updating and device-updated events, and
        /// the static OnVersionChanged to version changes. As a result, the two device handlers run
        /// around every device update the device manager reports.
        /// </summary>
        public DeviceUpdate()
        {
            this.m_allPoolDevices = new List<DeviceObject.IDeviceObject>();
            SoftMotionVersion.VersionChanged += new EventHandler<SoftMotionVersionChangeEventArgs>(OnVersionChanged);
            APEnvironment.ObjectMgr.ObjectAdded += new Core.Objects.ObjectEventHandler(this.OnObjectAdded);
            APEnvironment.DeviceMgr.DeviceUpdated += new DeviceEventHandler(DeviceMgr_DeviceUpdated);
            APEnvironment.DeviceMgr.DeviceUpdating += new DeviceCancelEventHandler(DeviceMgr_DeviceUpdating);
        }
        #endregion constructor

        #region methods: device update
        /// <summary>
        /// Only root devices, whose parent GUID is empty, are handled. The snapshot is replaced
        /// with this PLC's pool devices and its status is recorded. When that status is Enabled,
        /// the general axis pool is removed, so FinalizeUpdate can later add the saved devices
        /// again under a pool.
        /// </summary>
        void DeviceMgr_DeviceUpdating(object sender, DeviceCancelEventArgs e)
        {
            if (!OH.Exists(e.ProjectHandle, e.ObjectGuid))
                return;
            Core.Objects.IMetaObjectStub mos = OH.GetStub(e.ProjectHandle, e.ObjectGuid);
            if (mos.ParentObjectGuid == Guid.Empty)
            {
                DeviceObject.IDeviceObject5 devSMPLC = OH.Resolve<DeviceObject.IDeviceObject5>(mos);
                // Clearing first keeps devices from an earlier, unfinished update out of this
                // snapshot.
                m_allPoolDevices.Clear();
                m_allPoolDevices.AddRange(CH.AllAxisPoolDevices(devSMPLC));
                m_SMStatusBeforeUpdate = SoftMotionPLCSettings.GetStatus(devSMPLC);
                if (m_SMStatusBeforeUpdate == ESoftMotionPLCStatus.Enabled)
                {
                    DeviceObject.IDeviceObject devPoolMO = CH.FindGeneralAxisPoolDevice(devSMPLC);
                    if (devPoolMO != null)
                        APEnvironment.ObjectMgr.RemoveObjectWithoutParentCheck(devPoolMO.MetaObject.ProjectHandle, devPoolMO.MetaObject.ObjectGuid); //during SoftMotionUpdate re-adding, the ObjMgr is not informed
                }
            }
        }

        void DeviceMgr_DeviceUpdated(object sender, DeviceEventArgs e)
        {
            //update is necessary if
            // - SoftMotion was explicitly changed in the device dialog
            // - devices in the IO tree with SoftMotion io modules were added or removed

            if (!OH.Exists(e.ProjectHandle, e.ObjectGuid))
                return;
            Core.Objects.IMetaObjectStub mosDev = OH.GetStub(e.ProjectHandle, e.ObjectGuid);
            if (mosDev.ParentObjectGuid != Guid.Empty)  //we only deal with root devices
                return;
            DeviceObject.IDeviceObject5 devSMPLC = OH.Resolve<DeviceObject.IDeviceObject5>(mosDev);    
            // Status recorded by DeviceMgr_DeviceUpdating for this update; it is compared with the
            // status the update produced.
            ESoftMotionPLCStatus SMStatusBefore = m_SMStatusBeforeUpdate;
            ESoftMotionPLCStatus SMStatusAfter = SoftMotionPLCSettings.GetStatus(devSMPLC);
            // A MotionPLC needs an explicit axis pool connector. One is added through the
            // project's undo manager only when none exists yet.
            if (SMStatusAfter == ESoftMotionPLCStatus.MotionPLC)
            {
                Core.Objects.IUndoManager um = APEnvironment.ObjectMgr.GetUndoManager(e.ProjectHandle);
                AddExplicitAxisPoolIfNecessary(devSMPLC, um);    
            }
            // Worked case: before Enabled, after Possible. Motion is enabled again and the device
            // is resolved again after enabling. The snapshot then goes back under the general axis
            // pool. SMStatusAfter is set to Enabled, so the library check below sees libraries on
            // both sides and changes nothing.
            if (HasMotionLibs(SMStatusBefore) && SMStatusAfter == ESoftMotionPLCStatus.Possible)
            {
                //this is the case that SoftMotion was disabled for the device (no tree and lib updates)
                CH.EnableSoftMotion(devSMPLC);
                
                //preparations and finalization of libs and GeneralAxisPool insertions that were interrupted for SoftMotion update
                devSMPLC = OH.Resolve<DeviceObject.IDeviceObject5>(mosDev);    
                DeviceObject.IDeviceObject mo = CH.FindGeneralAxisPoolDevice(devSMPLC);
                FinalizeUpdate(mo);
                SMStatusAfter = ESoftMotionPLCStatus.Enabled;
            }
            else if (m_allPoolDevices.Count > 0 && SMStatusBefore == ESoftMotionPLCStatus.Enabled && SMStatusAfter == ESoftMotionPLCStatus.MotionPLC)
            {
                //this is the SlotIndex check. The App needs to be updated anyway because of a new explicit Axis Pool.
                Core.Objects.IObject obj = CH.FindExplicitAxisPoolObject(devSMPLC);
                // After AddExplicitAxisPoolIfNecessary ran for this MotionPLC device, the saved
                // pool devices are added back under the explicit axis pool.
                FinalizeUpdate(obj);
            }
            // Libraries change only when motion libraries are gained or lost. For example,
            // Possible to MotionPLC loads them, while Enabled to MotionPLC changes nothing.
            if (HasMotionLibs(SMStatusBefore)!=HasMotionLibs(SMStatusAfter))
                OnSoftMotionStatusChanged(mosDev, SMStatusBefore, SMStatusAfter);
        } 
        
        /// <summary>
        /// The check first stops repeated updates of the same MotionPLC from adding a second
        /// explicit axis pool connector.
        /// </summary>
        private void AddExplicitAxisPoolIfNecessary(DeviceObject.IDeviceObject5 devPLC, IUndoManager um)
        {
            if (CH.FindExplicitAxisPoolObject(devPLC) == null)
                CH.AddExplicitAxisPoolConnector(devPLC, um);
        }
        
        /// <summary>
        /// Loads or unloads motion placeholders in each application stub under the device. merged
        /// holds the top-level entries of the profile that matches the current version.
        /// withoutLibsList is always empty, because DetermineLibsToInsert(null) returns no entries.
        /// Gaining libraries therefore adds merged and removes nothing, and losing them removes
        /// merged and adds nothing. Nothing happens when no version is set.
        /// </summary>
        public static void OnSoftMotionStatusChanged(Core.Objects.IMetaObjectStub mosDev, ESoftMotionPLCStatus SMStatusBefore, ESoftMotionPLCStatus SMStatusAfter)
        { 
            if (HasMotionLibs(SMStatusBefore) || HasMotionLibs(SMStatusAfter))
            {
                //according to a SM status change, the SM lib placeholders are (Un)loaded.
                if (SoftMotionVersion.GetVersion() != null)
                {
                    Version version = SoftMotionVersion.GetVersion();
                    IList<Pair<string, SMProfileEntry>> merged = DetermineLibsToInsert(((SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr).FindMatchingProfile(version));
                    IList<Pair<string, SMProfileEntry>> withoutLibsList = DetermineLibsToInsert(null);
                    var addList = HasMotionLibs(SMStatusAfter) ? merged : withoutLibsList;
                    var removeList = HasMotionLibs(SMStatusAfter) ? withoutLibsList : merged;
                    foreach (Core.Objects.IMetaObjectStub mosApp in OH.SubObjectStubs(mosDev))
                    {
                        if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mosApp.ObjectType))
                            AddRemoveMotionLibs(mosApp.ProjectHandle, mosApp.ObjectGuid, removeList, addList);
                    }
                }
            }
        }
        
        /// <summary>
        /// Enabled and MotionPLC are the statuses that carry motion libraries; every other status
        /// counts as having none.
        /// </summary>
        static bool HasMotionLibs(ESoftMotionPLCStatus status)
        {
            return status == ESoftMotionPLCStatus.Enabled || status == ESoftMotionPLCStatus.MotionPLC;
        }        

        /// <summary>
        /// Adds the saved devices under objParent in snapshot order, with slot indices 0, 1, 2 and
        /// so on; for example, three pool devices get slots 0 to 2. The finally block empties the
        /// snapshot and resets the status whether adding succeeds or throws. A later
        /// DeviceMgr_DeviceUpdated without a new DeviceMgr_DeviceUpdating therefore finds nothing
        /// to add back.
        /// </summary>
        private void FinalizeUpdate(Core.Objects.IObject objParent)
        {
            try //every time when the m_SMStatusBeforeUpdate is set to enabled, the list has to be filled
            {
                int projectHandle = objParent.MetaObject.ProjectHandle;
                Guid parentGuid = objParent.MetaObject.ObjectGuid;
                int slotIndex = 0;
                foreach (DeviceObject.IDeviceObject dev in m_allPoolDevices)
                {
                    // Each device keeps its own object GUID and name when it is added back.
                    APEnvironment.ObjectMgr.AddObjectUnchecked(projectHandle, parentGuid, dev.MetaObject.ObjectGuid, dev, dev.MetaObject.Name, slotIndex);
                    slotIndex++;
                }
                return;
            }
            finally
            {
                m_allPoolDevices.Clear();
                m_SMStatusBeforeUpdate = ESoftMotionPLCStatus.Disabled;
            }
        }
        #endregion methods: device update.

        #region methods: version update
        /// <summary>
        /// Moves every motion application of the primary project from the old profile's top-level
        /// libraries to the new profile's. Only libraries that differ between the two are unloaded
        /// or loaded. Without a primary project nothing happens.
        /// </summary>
        static void OnVersionChanged(object sender, SoftMotionVersionChangeEventArgs e)
        {
            Core.IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
            if (proj == null)
                return;
            SoftMotionProfile profileOld = ((SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr).FindMatchingProfile(e.Old);
            SoftMotionProfile profileNew = ((SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr).FindMatchingProfile(e.New); 
            if ((e.Old != null && profileOld==null) || (e.New != null && profileNew==null))
                return; //don't change anything for incompatible or unknown profiles. 
            
            IList<Pair<string, SMProfileEntry>> libsToRemove;
            IList<Pair<string, SMProfileEntry>> libsToAdd;
            DetermineLibsToRemoveAndAdd(profileOld, profileNew, out libsToRemove, out libsToAdd);
            int proj_handle = proj.Handle;
            // Every object GUID of the project is checked; IsMotionApp keeps only applications
            // whose device has SoftMotion enabled.
            foreach (Guid gdApp in APEnvironment.ObjectMgr.GetAllObjects(proj_handle))
            {
                if (IsMotionApp(proj_handle, gdApp))
                    AddRemoveMotionLibs(proj_handle, gdApp, libsToRemove, libsToAdd);
            }
        }
        #endregion methods: version update

        #region methods: libs for objects/apps insertion
        /// <summary>
        /// If no version is set yet, adding a root IDeviceObject5 for which SoftMotion isn't
        /// disabled first selects the newest version. If there is still no version afterwards, the
        /// handler stops. Otherwise it handles two cases: a library manager added to a motion
        /// application, or motion objects and devices added under a root device.
        /// </summary>
        void OnObjectAdded(object sender, Core.Objects.ObjectEventArgs e)
        {
            if (!OH.Exists(e.ProjectHandle, e.ObjectGuid))
                return;
            Core.Objects.IMetaObjectStub mosAdded = OH.GetStub(e.ProjectHandle, e.ObjectGuid);

            //set version if necessary (only add device)            
            if (SoftMotionVersion.GetVersion() == null && OH.IsRoot(mosAdded) && OH.HasType<DeviceObject.IDeviceObject5>(mosAdded) && !IsSoftMotionDisabled(mosAdded))
                APEnvironment.SoftMotionProfileMgr.SetNewestVersion();

            Version version = SoftMotionVersion.GetVersion();
            if (version == null)
                return;
            //Lib is inserted to project. Check if it is inserted to app
            if (OH.HasType<LibManObject.ILibManObject>(mosAdded) && IsMotionApp(mosAdded.ProjectHandle, mosAdded.ParentObjectGuid))
            {
                // The application's library manager gets all top-level placeholders of the current
                // profile; the removal list is empty.
                SoftMotionProfile profile = ((SoftMotionProfileMgr)APEnvironment.SoftMotionProfileMgr).FindMatchingProfile(version);
                AddRemoveMotionLibs(mosAdded.ProjectHandle, mosAdded.ParentObjectGuid, DetermineLibsToInsert(null), DetermineLibsToInsert(profile));
            }
            //GeneralAxisPool or MCAxis is inserted. Enable SoftMotion for the root device if possible
            else if (OH.HasType<ISoftMotionObject>(mosAdded) || (OH.HasType<DeviceObject.IDeviceObject>(mosAdded) && IsSoftMotionDevice(mosAdded)))
            {
                // A SoftMotion object, or a device with a drive or encoder child connector,
                // enables motion on its root device only when the root's status is Possible. Other
                // statuses are left as they are.
                DeviceObject.IDeviceObject5 rootDevObj = (DeviceObject.IDeviceObject5)CH.GetRootDevice(mosAdded);
                if (rootDevObj!=null && SoftMotionPLCSettings.GetStatus(rootDevObj) == ESoftMotionPLCStatus.Possible)
                    CH.EnableSoftMotion(rootDevObj);//The SoftMotion extension objects have been inserted.
            }
        }

        private static bool IsSoftMotionDisabled(Core.Objects.IMetaObjectStub mos)
        {
            return SoftMotionPLCSettings.IsSoftMotionDisabledS(OH.Resolve<IDeviceObject5>(mos));
        }

        /// <summary>
        /// Returns true as soon as one child-role connector has a module type that the static
        /// editor reports as a SoftMotion drive or encoder. Connectors with other roles are
        /// skipped.
        /// </summary>
        static bool IsSoftMotionDevice(Core.Objects.IMetaObjectStub mos)
        {
            IStaticSoftMotionEditor4 ime = APEnvironment.StaticSoftMotionEditor;
            foreach (IConnector conn in OH.Resolve<DeviceObject.IDeviceObject>(mos).Connectors)
            {
                if (conn.ConnectorRole == DeviceObject.ConnectorRole.Child)
                {
                    if (ime.IsSMDriveModuleType(conn.ModuleType) || ime.IsSMEncoderModuleType(conn.ModuleType))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For one application, unloads every placeholder in libsToRemove before loading every one
        /// in libsToAdd, always with the loader's default resolver type. Unloading uses only the
        /// library id, while loading also passes the entry's Resolution as a hint.
        /// </summary>
        static void AddRemoveMotionLibs(int nProj, Guid gdApp, IList<Pair<string, SMProfileEntry>> libsToRemove, IList<Pair<string, SMProfileEntry>> libsToAdd)
        {
            LibManObject.ILibraryLoader12 loader = APEnvironment.LibraryLoader;
            foreach (Pair<string, SMProfileEntry> libToRemove in libsToRemove)
            {
                string libId = libToRemove.first;
                loader.UnloadSystemPlaceholderLibrary(libId, nProj, gdApp, loader.DefaultPlaceholderResolverTypeGuid);
            }
            foreach (Pair<string, SMProfileEntry> libToAdd in libsToAdd)
            {
                string libId = libToAdd.first;
                string resHint = libToAdd.second.Resolution;
                loader.LoadSystemPlaceholderLibrary(libId, resHint, nProj, gdApp, loader.DefaultPlaceholderResolverTypeGuid);
            }
        }

        /// <summary>
        /// Works like a sorted merge of two id-ordered lists. For example, old A,B,D and new B,C,D
        /// give remove A and add C, while B and D stay loaded. Ids that are equal under
        /// case-insensitive invariant comparison count as the same library, so a changed Resolution
        /// for a kept id is not reapplied.
        /// </summary>
        static void DetermineLibsToRemoveAndAdd(SoftMotionProfile profileOld, SoftMotionProfile profileNew, out IList<Pair<string, SMProfileEntry>> libsToRemove, out IList<Pair<string, SMProfileEntry>> libsToAdd)
        {
            IList<Pair<string, SMProfileEntry>> seqOld = DetermineLibsToInsert(profileOld);
            IList<Pair<string, SMProfileEntry>> seqNew = DetermineLibsToInsert(profileNew);
            libsToRemove = new List<Pair<string, SMProfileEntry>>();
            libsToAdd = new List<Pair<string, SMProfileEntry>>();
            int i = 0;
            int j = 0;
            int nOldCount = seqOld.Count;
            int nNewCount = seqNew.Count;
            IComparer<string> cmp = StringComparer.InvariantCultureIgnoreCase;
            while (i < nOldCount && j < nNewCount)
            {
                int c = cmp.Compare(seqOld[i].first, seqNew[j].first);
                if (c < 0)
                {
                    libsToRemove.Add(seqOld[i]);
                    ++i;
                }
                else if (c > 0)
                {
                    libsToAdd.Add(seqNew[j]);
                    ++j;
                }
                else
                {
                    ++j;
                    ++i;
                }
            }
            // When the new list runs out first, every remaining old id is removed; the next loop
            // does the reverse for remaining new ids.
            while (i < nOldCount)
            {
                libsToRemove.Add(seqOld[i]);
                ++i;
            }
            while (j < nNewCount)
            {
                libsToAdd.Add(seqNew[j]);
                ++j;
            }
        }

        /// <summary>
        /// Collects the entries marked InsertToplevel, keyed by library id, and returns them
        /// ordered by id, as the merge above needs. A null profile gives an empty list, which
        /// callers use as the set without motion libraries.
        /// </summary>
        static IList<Pair<string, SMProfileEntry>> DetermineLibsToInsert(SoftMotionProfile p)
        {
            List<Pair<string, SMProfileEntry>> result = new List<Pair<string, SMProfileEntry>>();
            if (p != null)
            {
                foreach (KeyValuePair<string, SMProfileEntry> entry in p.Entries)
                {
                    if (entry.Value.InsertToplevel)
                        result.Add(Fun.Pair(entry.Key, entry.Value));
                }
            }

            return Fun.Sorted<Pair<string, SMProfileEntry>>((p1, p2) => p1.first.CompareTo(p2.first), result);
        }

        /// <summary>
        /// Needs a non-empty GUID of an existing object with an application type whose nearest
        /// device ancestor has SoftMotion enabled. OnObjectAdded passes ParentObjectGuid, which is
        /// empty for root objects, so those return false.
        /// </summary>
        static bool IsMotionApp(int nProj, Guid gdApp)
        {
            if (gdApp != Guid.Empty && OH.Exists(nProj, gdApp))
            {
                Core.Objects.IMetaObjectStub mosApp = OH.GetStub(nProj, gdApp);
                return typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mosApp.ObjectType) && IsMotionEnabled(ParentDevice(mosApp));
            }
            return false;
        }

        /// <summary>
        /// Returns false for a null stub, or for one whose type is not IDeviceObject5, before any
        /// object is read.
        /// </summary>
        internal static bool IsMotionEnabled(Core.Objects.IMetaObjectStub mos)
        {
            return mos != null &&
                typeof(DeviceObject.IDeviceObject5).IsAssignableFrom(mos.ObjectType) &&
                    IsMotionEnabled((DeviceObject.IDeviceObject5)APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object);
        }

        internal static bool IsMotionEnabled(DeviceObject.IDeviceObject5 devObj)
        {
            return SoftMotionPLCSettings.IsSoftMotionEnabledS(devObj);
        }

        /// <summary>
        /// Walks up from mos itself through parent stubs to the first stub with a device type. For
        /// example, for an application under a PLC it returns the PLC's stub. It returns null for a
        /// null mos or when the root is passed without meeting a device.
        /// </summary>
        static Core.Objects.IMetaObjectStub ParentDevice(Core.Objects.IMetaObjectStub mos)
        {
            Core.Objects.IMetaObjectStub res = mos;
            while (res != null && !typeof(DeviceObject.IDeviceObject).IsAssignableFrom(res.ObjectType))
            {
                if (res.ParentObjectGuid != Guid.Empty)
                    res = OH.GetStub(res.ProjectHandle, res.ParentObjectGuid);
                else
                    res = null;
            }
            return res;
        }
        #endregion methods
    }
    #endregion class DeviceUpdate
}

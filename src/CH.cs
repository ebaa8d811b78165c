using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditorSoftMotion;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// Custom helper
    /// </summary>
    internal static class CH
    {
        #region Constants

        /// <summary>
        /// Name of axis pool
        /// </summary>
        public const string GeneralAxisPool_Name = "SoftMotion General Axis Pool";

        /// <summary>
        /// Module type of axis pool
        /// </summary>
        public const int GeneralAxisPool_ModuleType = 1279;

        /// <summary>
        /// Module interface of axis pool
        /// </summary>
        public const string GeneralAxisPool_Interface = "Common.SoftMotion.General";

        /// <summary>
        /// Module type of implicit axis pool
        /// </summary>
        public const int GeneralAxisPoolImplicit_ModuleType = 1278;

        /// <summary>
        /// Module interface of implicit axis pool
        /// </summary>
        public const string GeneralAxisPoolImplicit_Interface = "Common.SoftMotion.GeneralImplicit";

        /// <summary>
        /// Guid comand category duvice commands
        /// </summary>
        public static readonly Guid GUID_DEVICECMDCATEGORY = new Guid("61ACA6D6-F298-47be-972E-99601E7E9410");

        /// <summary>
        /// Device type of axis pool device
        /// </summary>
        public const int GeneralAxisPoolDevice_Type = 1249;

        /// <summary>
        /// Device id of axis pool device
        /// </summary>
        public const string GeneralAxisPoolDevice_Id = "0000 0001";

        /// <summary>
        /// Device version of axis pool devices
        /// </summary>
        public const string GeneralAxisPoolDevice_Version = "4.9.0.0";

        /// <summary>
        /// Start id for connectors
        /// </summary>
        public static readonly int CONNECTORSTARTID = 1000;
        #endregion

        #region Variables

        /// <summary>
        /// Compared with the structured view guid of the active navigator to tell whether the
        /// device tree has focus.
        /// </summary>
        private static readonly Guid GUID_DEVICE_TREE = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        #endregion

        #region Device tree specific

        /// <summary>
        /// Determines whether the active view is the device tree 
        /// </summary>
        /// <returns>True for device tree</returns>
        public static bool IsDeviceTreeActiveView()
        {
            // Frame can be null, for example before the main window exists, so every step is
            // null-checked and the result is false instead of an exception.
            IFrame frame = APEnvironment.Engine.Frame;
            INavigatorControl activeView = (frame != null) ? frame.ActiveView as INavigatorControl : null;
            return (activeView != null) && (activeView.StructuredViewGuid == GUID_DEVICE_TREE);
        }

        /// <summary>
        /// Returns the root device of the selected object
        /// </summary>
        /// <returns>Root device of the selected object</returns>
        public static IDeviceObject GetRootOfSelectedObject()
        {
            // Returns null when there is no primary project, the selection is not exactly one
            // node, or the top object is not a device.
            return GetRootDevice(GetSelectedMetaObjectStub());
        }

        /// <summary>
        /// Returns the root device of the metaobject
        /// </summary>
        /// <param name="mos">Start of search</param>
        /// <returns>Root device of metaobject</returns>
        public static IDeviceObject GetRootDevice(IMetaObjectStub mos)
        {
            if (mos == null) return null;
            while (mos.ParentObjectGuid != Guid.Empty) mos = APEnvironment.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
            // The topmost object may be something other than a device; in that case null is
            // returned, not a cast failure.
            return typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) ? OH.Resolve<IDeviceObject>(mos) : null;
        }

        /// <summary>
        /// Find device with top parent with given project handle and with given name (extended if overloaded)
        /// </summary>
        /// <param name="nProj">Project handle</param>
        /// <param name="stDeviceName">Name of the device</param>
        /// <returns>Found device</returns>
        internal static IDeviceObject FindRootDeviceByName(int nProj, string stDeviceName)
        {
            string[] name = new string[1] { stDeviceName };
            // Only the first match is used, so with duplicate names the result depends on the
            // enumeration order.
            IMetaObjectStub mos = OH.EnumFromGuids(nProj, APEnvironment.ObjectMgr.GetAllObjects(nProj, name)).FirstOrDefault();
            // A name that matches a non-device object yields null, which the batch commands report
            // as a failure.
            if (mos == null || !OH.HasType<IDeviceObject>(mos)) return null;
            return OH.Resolve<IDeviceObject>(mos);
        }
        #endregion General

        #region DeviceCommands

        /// <summary>
        /// Get selected device
        /// </summary>
        /// <returns>Selected device</returns>
        public static IDeviceObject GetSelectedDevice()
        {
            IMetaObjectStub mosSelected = GetSelectedMetaObjectStub();
            // Only returns a device if the selected node, or its nearest non-folder ancestor, is
            // itself a device; unlike GetRootOfSelectedObject it does not climb to the root.
            if ((mosSelected != null) && typeof(IDeviceObject).IsAssignableFrom(mosSelected.ObjectType)) return (IDeviceObject)APEnvironment.ObjectMgr.GetObjectToRead(mosSelected.ProjectHandle, mosSelected.ObjectGuid).Object;
            return null;
        }

        /// <summary>
        /// Get selected device meta object
        /// </summary>
        /// <returns>Meta object stub of selected device</returns>
        private static IMetaObjectStub GetSelectedMetaObjectStub()
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null) return null;
            ISVNode[] svNodeSelected = APEnvironment.Engine.Projects.PrimaryProject.SelectedSVNodes;
            // Zero or several selected nodes both yield null, so the commands stay hidden for
            // multiple selections.
            if ((svNodeSelected == null) || (svNodeSelected.Length != 1)) return null;
            ISVNode svn = svNodeSelected[0];
            while (svn.IsFolder && svn.Parent != null) svn = svn.Parent;
            return svn.GetMetaObjectStub();
        }
        #endregion DeviceCommands

        #region Axis pool specific

        /// <summary>
        /// Retrieves all axis pool devices
        /// </summary>
        /// <param name="devPLC">Device to search in</param>
        /// <returns>All axis pool devices</returns>
        public static IEnumerable<IDeviceObject> AllAxisPoolDevices(this IDeviceObject devPLC)
        {
            // The explicit connector may sit either on the controller itself or on its axis pool
            // device, so both places are searched.
            IConnector con = devPLC.FindGeneralAxisPoolExplicitConnector();
            if (con == null)
            {
                IDeviceObject axisPool = devPLC.FindGeneralAxisPoolDevice();
                if (axisPool != null) con = axisPool.FindGeneralAxisPoolExplicitConnector();
            }
            // If neither place has the connector, con is null and the call below still runs on it.
            return con.ConnectedDevices();
        }

        /// <summary>
        /// Enables SoftMotion
        /// </summary>
        /// <param name="devPLC">ELREVIA control device</param>
        /// <returns>True than SoftMotion was enabled, otherwise unexpected error occured and False is returned</returns>
        public static bool EnableSoftMotion(IDeviceObject devPLC)
        {
            IGenericInterfaceExtensionProvider giep = devPLC as IGenericInterfaceExtensionProvider;
            // Without AddConnector support nothing is changed and false is returned, so the batch
            // command reports failure.
            if (devPLC != null && giep != null && giep.IsFunctionAvailable("AddConnector"))
            {
                IUndoManager um = APEnvironment.ObjectMgr.GetUndoManager(devPLC.MetaObject.ProjectHandle);
                // All three steps are grouped so a single undo reverts connector, axis pool device
                // and libraries together; disposing ends the group even if a step throws.
                using (CompoundUndoAction act = new CompoundUndoAction(um, "Enabling SoftMotion"))
                {
                    //Add new connector
                    string stConnector = CreateImplicitAxisPoolConnector(GetFreeConnectorId(devPLC));
                    UndoActionAddConnector action = new UndoActionAddConnector(devPLC, stConnector);
                    // The action is registered before Redo so the undo manager records it inside
                    // the compound group; Redo then applies the change once.
                    um.AddAction(action);
                    action.Redo();

                    //Add Axis pool device
                    IMetaObjectStub mosCnc = OH.StubFromObject(devPLC);
                    // The axis pool device is created with the controller as parent, then added as
                    // its child; the -1 index is passed through as is.
                    IDeviceObject nc = CreateAxisPoolDevice(mosCnc);
                    APEnvironment.ObjectMgr.AddObject(mosCnc.ProjectHandle, mosCnc.ObjectGuid, Guid.NewGuid(), nc, GeneralAxisPool_Name, -1);

                    //Enable Toolbox and global declaration of library
                    UndoActionAddMotionLibs actionLibs = new UndoActionAddMotionLibs(devPLC);
                    um.AddAction(actionLibs);
                    actionLibs.Redo();

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get a free connector id for the device
        /// </summary>
        /// <param name="devPLC">Device to check</param>
        /// <returns>Free connector id for the device</returns>
        private static int GetFreeConnectorId(IDeviceObject devPLC)
        {
            // Ids are sorted ascending so the gap search below can stop at the first hole.
            IList<int> lstConnectorIds = Fun.Sorted(Fun.Map<IConnector, int>(con => con.ConnectorId, new CollectionROAdaptor<IConnector>(devPLC.Connectors)));
            int nId = 0;
            // Returns the smallest non-negative id not in use. Example: ids 0,1,3 give 2; ids 1,2
            // give 0; no connectors give 0.
            foreach (int i in lstConnectorIds)
            {
                if (nId < i) break;
                // Guards i + 1 from overflowing past int.MaxValue.
                if (i < int.MaxValue) nId = i + 1;
                else throw new Exception("More than 2^31 connectors?");
            }
            return nId;
        }

        /// <summary>
        /// Disables SoftMotion for the given device
        /// </summary>
        /// <param name="devPLC">Device to disable SoftMotion for</param>
        /// <returns>True if SoftMotion was disabled</returns>
        public static bool DisableSoftMotion(IDeviceObject devPLC)
        {
            //Axis pool device
            IDeviceObject axisPoolDevice = devPLC.FindGeneralAxisPoolDevice();
            // Without an axis pool device nothing is changed and false is returned.
            if (axisPoolDevice == null) return false;

            IUndoManager um = APEnvironment.ObjectMgr.GetUndoManager(devPLC.MetaObject.ProjectHandle);
            // Groups the removal steps so one undo restores the whole enabled state.
            using (CompoundUndoAction act = new CompoundUndoAction(um, "Disabling SoftMotion"))
            {
                //Axis pool device
                OH.RemoveWithoutParentChecks(axisPoolDevice);

                //Implicit Axis pool connector: the existing one, or a free id when there is none
                IConnector conImplicit = devPLC.FindGeneralAxisPoolImplicitConnector();
                string stConnector = CreateImplicitAxisPoolConnector(conImplicit != null ? conImplicit.ConnectorId : GetFreeConnectorId(devPLC));
                // Wrapping in the inverse turns the add action's Redo into its Undo and back.
                UndoActionInverse actionAddConnector = new UndoActionInverse(new UndoActionAddConnector(devPLC, stConnector));
                um.AddAction(actionAddConnector);
                actionAddConnector.Redo();

                //Remove additional settings
                UndoActionInverse libs = new UndoActionInverse(new UndoActionAddMotionLibs(devPLC));
                um.AddAction(libs);
                libs.Redo();

                return true;
            }
        }

        /// <summary>
        /// Enables SoftMotion
        /// </summary>
        /// <param name="giep">ELREVIA control device</param>
        /// <param name="stConnector">Connector to add</param>
        public static void AddConnector(IGenericInterfaceExtensionProvider giep, string stConnector)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Throws an XmlException if the connector string is not well-formed XML.
            xmlDoc.LoadXml(stConnector);
            giep.CallFunction("AddConnector", xmlDoc);
        }

        /// <summary>
        /// Find general axis pool implicit connector on device
        /// </summary>
        /// <param name="devPLC">Device to search in</param>
        /// <returns>General axis pool connecto if found</returns>
        public static IConnector FindGeneralAxisPoolImplicitConnector(this IDeviceObject devPLC)
        {
            // Returns the first connector that matches both module type and interface; both must
            // match.
            foreach (IConnector con in devPLC.Connectors) if (con.ModuleType == GeneralAxisPoolImplicit_ModuleType && con.Interface == GeneralAxisPoolImplicit_Interface) return con;
            return null;
        }

        /// <summary>
        /// Adds the explicit axis pool connector under the given undo manager; the caller supplies
        /// any grouping.
        /// </summary>
        internal static void AddExplicitAxisPoolConnector(this IDeviceObject5 devPLC, IUndoManager um)
        {
            string stConnector = CreateExplicitAxisPoolConnector(GetFreeConnectorId(devPLC));
            UndoActionAddConnector action = new UndoActionAddConnector(devPLC, stConnector);
            um.AddAction(action);
            action.Redo();
        }

        /// <summary>
        /// Searches child objects, not the device's own connector list, because explicit connectors
        /// are stored as children.
        /// </summary>
        internal static IObject FindExplicitAxisPoolObject(this IDeviceObject5 devPLC)
        {
            foreach (IMetaObjectStub mos in OH.EnumChildren(OH.StubFromObject(devPLC)))
                if (OH.HasType<IExplicitConnector>(mos))
                {
                    var explicitConnector = OH.Resolve<IExplicitConnector>(mos);
                    var connector = (IConnector)explicitConnector;
                    if (connector.ModuleType == GeneralAxisPool_ModuleType && connector.Interface == GeneralAxisPool_Interface) return explicitConnector;
                }
            return null;
        }

        /// <summary>
        /// Find general axis pool explicit connector on device
        /// </summary>
        /// <param name="dev">Device to search in</param>
        /// <returns>General axis pool connector if found</returns>
        public static IConnector FindGeneralAxisPoolExplicitConnector(this IDeviceObject dev)
        {
            foreach (IConnector con in dev.Connectors) if (con.ModuleType == GeneralAxisPool_ModuleType  && con.Interface == GeneralAxisPool_Interface) return con;
            return null;
        }

        /// <summary>
        /// Find general axis pool device on device
        /// </summary>
        /// <param name="devPLC">Device to search in</param>
        /// <returns>General axis pool device if found</returns>
        public static IDeviceObject FindGeneralAxisPoolDevice(this IDeviceObject devPLC)
        {
            foreach (IMetaObjectStub mos in OH.EnumChildren(OH.StubFromObject(devPLC)))
                if (OH.HasType<IDeviceObject>(mos))
                {
                    IDeviceObject dev = OH.Resolve<IDeviceObject>(mos);
                    // Matched on device type and id only; the version is not checked.
                    if (dev.DeviceIdentification.Type == GeneralAxisPoolDevice_Type && dev.DeviceIdentification.Id == GeneralAxisPoolDevice_Id) return dev;
                }
            return null;
        }

        /// <summary>
        /// Get all devices connected at a connector below this axis pool
        /// </summary>
        /// <param name="con">Axis pool connector to check</param>
        /// <returns>All connected devices at axis pool</returns>
        public static IEnumerable<IDeviceObject> ConnectedDevices(this IConnector con)
        {
            // A connector that is not an IO provider yields an empty sequence.
            if (!(con is IIoProvider iop)) yield break;
            foreach (IIoProvider iopChild in iop.Children) yield return (IDeviceObject)iopChild.GetMetaObject().Object;
        }
        #endregion

        /// <summary>
        /// Creates an implicit connector based on the General Axis Pool
        /// </summary>
        /// <param name="iConnectorId">ID of new connector</param>
        /// <returns>Implicit axis pool connector</returns>
        public static string CreateImplicitAxisPoolConnector(int iConnectorId)
        {
            // The id is inserted unquoted into XML; the interface and module type are constants
            // that match FindGeneralAxisPoolImplicitConnector.
            return
@"<Connector connectorId=""" + iConnectorId + @""" explicit=""false"" interface=""" + GeneralAxisPoolImplicit_Interface + @""" moduleType=""" + GeneralAxisPoolImplicit_ModuleType + @""" role=""parent"">
    <InterfaceName name=""local:DrivePoolImplicit"">SoftMotion General Axis Pool_Implicit</InterfaceName>
    <Var max=""1"" />
</Connector>
";
        }

        /// <summary>
        /// Creates an explicit connector for the General Axis Pool
        /// </summary>
        /// <param name="iConnectorId">ID of new connector</param>
        /// <returns>Explicit axis pool connector</returns>
        public static string CreateExplicitAxisPoolConnector(int iConnectorId)
        {
            // Module type and interface match FindGeneralAxisPoolExplicitConnector and
            // FindExplicitAxisPoolObject.
            return
@"<Connector connectorId=""" + iConnectorId + @""" explicit=""true"" interface=""" + GeneralAxisPool_Interface + @""" moduleType=""" + GeneralAxisPool_ModuleType + @""" role=""parent"">
    <InterfaceName name=""local:DrivePool"">" + GeneralAxisPool_Name + @"</InterfaceName>
    <Icon name=""local:DrivePoolIcon"">DrivePool.ico</Icon>
    <Var />
 </Connector>
";
        }

        /// <summary>
        /// Creates the axis pool device
        /// </summary>
        /// <param name="mosParent">Parent meta object stub</param>
        /// <returns>The axis pool device</returns>
        public static IDeviceObject CreateAxisPoolDevice(IMetaObjectStub mosParent)
        {
            return CreateDevice(mosParent, GeneralAxisPoolDevice_Type, GeneralAxisPoolDevice_Id, GeneralAxisPoolDevice_Version);
        }

        /// <summary>
        /// Creates a device with the given type id and version and adds it to the given parent
        /// </summary>
        /// <param name="mosParent">Parent of new device</param>
        /// <param name="type">Type of device</param>
        /// <param name="id">Full device id of device to create</param>
        /// <param name="version">Version of device</param>
        /// <returns>The new device</returns>
        public static IDeviceObject CreateDevice(IMetaObjectStub mosParent, int type, string id, string version)
        {
            // The factory takes positional string arguments; the parent's project handle and guid
            // come last.
            return (IDeviceObject)(APEnvironment.CreateDeviceObjectFactory().Create(new string[]{ type.ToString(), id, version, "", "0", mosParent.ProjectHandle.ToString(), mosParent.ObjectGuid.ToString() }));
        }
    }
}

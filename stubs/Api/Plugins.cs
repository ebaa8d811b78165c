// Stand-in for the ElreVia IDE: the API of the IDE's other plug-ins, declared from this plug-in's calls
// (called members only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceIdentification
    {
        int Type { get; }
        string Id { get; }
        string Version { get; }
    }

    public enum ConnectorRole
    {
        Parent,
        Child,
    }

    public interface IConnector
    {
        int ConnectorId { get; }
        int ModuleType { get; }
        string Interface { get; }
        ConnectorRole ConnectorRole { get; }
    }

    public interface IDeviceObject : IObject
    {
        /// <summary>The device's <see cref="IConnector"/>s.</summary>
        ICollection Connectors { get; }
        IDeviceIdentification DeviceIdentification { get; }
    }

    public interface IDeviceObject5 : IDeviceObject
    {
        IDeviceIdentification DeviceIdentificationNoSimulation { get; }
    }

    /// <summary>A connector that stands as an object of its own in the device tree.</summary>
    public interface IExplicitConnector : IObject { }

    /// <summary>A place in the IO tree; its children are the devices connected below it.</summary>
    public interface IIoProvider
    {
        IIoProvider[] Children { get; }
        IMetaObject GetMetaObject();
    }

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
    }

    public class DeviceCancelEventArgs : DeviceEventArgs
    {
        public DeviceCancelEventArgs(int nProjectHandle, Guid objectGuid) : base(nProjectHandle, objectGuid) { }
    }

    public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

    public delegate void DeviceCancelEventHandler(object sender, DeviceCancelEventArgs e);

    public interface IDeviceManager
    {
        event DeviceCancelEventHandler DeviceUpdating;
        event DeviceEventHandler DeviceUpdated;
    }
}

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>The library manager object of an application.</summary>
    public interface ILibManObject : IObject { }

    public interface ILibraryLoader6
    {
        void LoadSystemPlaceholderLibrary(string stPlaceholder, string stResolutionHint, int nProjectHandle, Guid applicationGuid, Guid resolverTypeGuid);
        void UnloadSystemPlaceholderLibrary(string stPlaceholder, int nProjectHandle, Guid applicationGuid, Guid resolverTypeGuid);
    }

    public interface ILibraryLoader12 : ILibraryLoader6
    {
        Guid DefaultPlaceholderResolverTypeGuid { get; }
    }
}

namespace PELTELOR.ElreVia.LibraryLoader
{
    /// <summary>Resolves a placeholder that the first-level resolver left open.</summary>
    public interface ISecondLevelPlaceholderResolution2
    {
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName,
                                  string stDefaultLibrary, out string stDefaultNamespace);
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName,
                                  string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo);
    }
}

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObject : IObject { }
}

namespace PELTELOR.ElreVia.WorkspaceObject
{
    /// <summary>The object of a project that keeps the project's options.</summary>
    public interface IWorkspaceObject : IObject
    {
        byte[] OptionData { get; set; }
    }
}

namespace PELTELOR.ElreVia.ProjectArchive
{
    public enum PromptOverwriteResult
    {
        Overwrite,
        AlreadyExists,
        Cancel,
    }

    public interface IExtractProjectArchiveNotifyHandler
    {
        PromptOverwriteResult PromptOverwrite(string stFileName, string stDetails);
    }

    /// <summary>A kind of items that a project archive can hold.</summary>
    public interface IProjectArchiveCategory3
    {
        string Name { get; }
        string Description { get; }
        bool SelectByDefault { get; }
        IEnumerable<string> GetArchiveItemIds(int nProjectHandle);
        string GetArchiveItemDisplayName(string stArchiveItemId);
        void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream);
        bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler);
        bool ExtractArchiveItem(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler);
        void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds);
        void FinishArchiveItems(string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string[] stArchiveItemIds);
        bool IsArchiveItemSelectedByDefault(string stArchiveItemId, bool saveArchive);
        bool HandleArchiveItemSelectionChanging(string stArchiveItemId, bool selecting, bool saveArchive);
        void HandleArchiveItemSelectionChanged(string stArchiveItemId, bool selected, bool saveArchive);
    }
}

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    /// <summary>A tab of the Project Environment dialog.</summary>
    public interface IVersionSelectionControlProvider
    {
        UserControl GetControl();
        string ProviderName { get; }
    }

    public interface IVersionSelectionControl
    {
        bool NewVersionAvailable(bool bAutomaticUpdate);
        void Initialize();
        void Save();
        void Cancel();
        Dictionary<string, string> SetAllItemsToNewestVersion();
    }
}

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    public interface IStaticSoftMotionEditor4
    {
        bool IsSMDriveModuleType(int nModuleType);
        bool IsSMEncoderModuleType(int nModuleType);
    }

    /// <summary>An object of the SoftMotion editors, such as an axis.</summary>
    public interface ISoftMotionObject : IObject { }
}

// Stand-in for the ElreVia IDE: the core API, declared from the plug-in's calls (called members only).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Components
{
    /// <summary>Identifies a component; the host finds components by it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string stGuid) { Guid = new Guid(stGuid); }
        public Guid Guid { get; }
    }

    /// <summary>Marks a component that the host starts as a system instance.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string stName) { Name = stName; }
        public string Name { get; }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }

    public class ComponentManager
    {
        public static ComponentManager Singleton { get; } = new ComponentManager();

        /// <summary>The installation folder of the host; set at start.</summary>
        public string RootFolder { get; set; }
    }
}

namespace PELTELOR.ElreVia.Core.ComponentModel
{
    public interface IDependencyInjectable
    {
        void InjectionComplete();
    }

    public interface IProfileInformation
    {
        string ProfileName { get; }
    }

    public interface ISharedSingleInstanceProvider<T>
    {
        T Value { get; }
    }

    public interface ISingleInstanceProvider<T>
    {
        T Create();
        Guid TypeGuid { get; }
    }

    public interface ISharedMultipleInstancesProvider<T>
    {
        IEnumerable<T> Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectActiveProfileAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectSingleInstanceAttribute : Attribute
    {
        public bool Shared { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectSpecificInstanceAttribute : Attribute
    {
        public InjectSpecificInstanceAttribute(string stTypeGuid) { TypeGuid = new Guid(stTypeGuid); }
        public Guid TypeGuid { get; }
        public bool Shared { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectMultipleInstancesAttribute : Attribute
    {
        public bool Shared { get; set; }
        public bool Optional { get; set; }
    }
}

namespace PELTELOR.ElreVia.Core
{
    public interface IEngine3
    {
        IOEMCustomization OEMCustomization { get; }
    }

    public interface IOEMCustomization
    {
        string ProductPathComponent { get; }
    }

    public interface IEngine10
    {
        ICommandManager CommandManager { get; }
        IProjectManager Projects { get; }
        Views.IFrame Frame { get; }
        IResourceManager ResourceManager { get; }
    }

    public interface IProjectManager
    {
        IProject PrimaryProject { get; }
    }

    public interface IResourceManager
    {
        Icon GetIcon(Type type, string stResourceName);
    }

    public interface IProject
    {
        int Handle { get; }
        bool Dirty { get; }
        void Save();
        ISVNode[] SelectedSVNodes { get; }
    }

    /// <summary>A node of a structured view, such as the device tree.</summary>
    public interface ISVNode
    {
        bool IsFolder { get; }
        ISVNode Parent { get; }
        IMetaObjectStub GetMetaObjectStub();
    }

    public interface ICommandManager { }

    public interface ICommandManager2 : ICommandManager
    {
        void ExecuteCommand(Guid typeGuid, string[] arguments);
    }

    public interface ICommandManager3 : ICommandManager2
    {
        event EventHandler<CommandExecutedEventArgs> CommandExecuted;
    }

    public class CommandExecutedEventArgs : EventArgs
    {
        public CommandExecutedEventArgs(Guid commandGuid, bool bCancelled)
        {
            CommandGuid = commandGuid;
            ExcecutionCancelled = bCancelled;
        }

        public Guid CommandGuid { get; }
        public bool ExcecutionCancelled { get; }
    }

    public interface IMessageServiceWithKeys
    {
        void Error(string stMessage, string stMessageKey);
    }

    /// <summary>Functions an object offers by name, with XML in and out.</summary>
    public interface IGenericInterfaceExtensionProvider
    {
        bool IsFunctionAvailable(string stFunction);
        XmlDocument CallFunction(string stFunction, XmlDocument xmlIn);
    }
}

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IFrame
    {
        object ActiveView { get; }
    }
}

namespace PELTELOR.ElreVia.NavigatorControl
{
    public interface INavigatorControl
    {
        Guid StructuredViewGuid { get; }
    }
}

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IObject
    {
        IMetaObject MetaObject { get; }
    }

    public interface IMetaObject
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Guid ParentObjectGuid { get; }
        string Name { get; }
        IObject Object { get; }
    }

    /// <summary>Type, parent and children of an object, without reading the object.</summary>
    public interface IMetaObjectStub
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Guid ParentObjectGuid { get; }
        Guid[] SubObjectGuids { get; }
        Type ObjectType { get; }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
    }

    public interface IObjectManager8
    {
        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);
        Guid[] GetAllObjects(int nProjectHandle);
        Guid[] GetAllObjects(int nProjectHandle, string[] namePath);
        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);
        void SetObject(IMetaObject mo, bool bNotify, object hint);
        Guid AddObject(int nProjectHandle, Guid parentGuid, Guid objectGuid, IObject obj, string stName, int nIndex);
        Guid AddObjectUnchecked(int nProjectHandle, Guid parentGuid, Guid objectGuid, IObject obj, string stName, int nIndex);
        void RemoveObjectWithoutParentCheck(int nProjectHandle, Guid objectGuid);
        bool ExistsObject(int nProjectHandle, Guid objectGuid);
        IUndoManager GetUndoManager(int nProjectHandle);
        event ObjectEventHandler ObjectAdded;
    }

    public interface IUndoManager
    {
        void BeginCompoundAction(string stDescription);
        void EndCompoundAction();
        void AddAction(IUndoableAction action);
    }

    public interface IUndoableAction
    {
        string Description { get; }
        bool Merge(IUndoableAction action);
        object Redo();
        object Undo();
    }

    public interface IObjectFactory
    {
        IObject Create(string[] arguments);
    }
}

namespace PELTELOR.ElreVia.Core.Options
{
    public enum OptionRoot
    {
        DEFAULT,
        Project,
        Machine,
    }

    public interface IOptionKey
    {
        IOptionKey OpenSubKey(string stName);
        IOptionKey CreateSubKey(string stName);
        bool HasValue(string stName, Type type);
        object this[string stName] { get; set; }
        void DeleteValue(string stName);
    }

    public interface IOptionStorage
    {
        IOptionKey GetRootKey(OptionRoot root);
        void Save(int nFlags, Stream stream);
    }

    /// <summary>A page of the Options dialog.</summary>
    public interface IOptionEditor
    {
        string Name { get; }
        Icon SmallIcon { get; }
        Control CreateControl();
        bool Save(Control control, ref string stMessage, ref Control failedControl);
    }
}

namespace PELTELOR.ElreVia.Core.Messages
{
    public enum Severity
    {
        Error,
        Warning,
        Information,
    }

    public interface IMessageCategory
    {
        string Text { get; }
    }

    public interface IMessage
    {
        string Text { get; }
        Severity Severity { get; }
    }

    public interface IMessageStorage
    {
        void AddMessage(IMessageCategory category, IMessage message);
    }
}

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    /// <summary>The target settings of one device description.</summary>
    public interface ITargetSettings { }

    public interface ITargetSettingsProvider { }

    /// <summary>A component that registers target settings.</summary>
    public interface ITargetSettingsUser { }

    public interface IRegisteredTargetSetting
    {
        int GetIntValue(ITargetSettings targetSettings);
    }

    public interface ITargetSettingsRepository
    {
        ITargetSettings GetTargetSettingsById(DeviceObject.IDeviceIdentification deviceId);
    }

    public interface ITargetSettingsManager
    {
        ITargetSettingsRepository Settings { get; }
    }

    public interface ITargetSettingsManager2 : ITargetSettingsManager
    {
        IRegisteredTargetSetting RegisterSetting(string stKey, int nDefault, string stDescription, string stDisplayName, object minimum, object maximum);
    }
}

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface IStandardCommand
    {
        Guid Category { get; }
        string Name { get; }
        string Description { get; }
        string ToolTipText { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        bool Enabled { get; }
        string[] BatchCommand { get; }
        void AddedToUI();
        string[] CreateBatchArguments();
        void ExecuteBatch(string[] arguments);
        bool IsVisible(bool bContextMenu);
        void RemovedFromUI();
    }
}

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AssociatedOnlineHelpTopicAttribute : Attribute
    {
        public AssociatedOnlineHelpTopicAttribute(string stTopic) { Topic = stTopic; }
        public string Topic { get; }
    }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompilerVersionManager6 { }
}

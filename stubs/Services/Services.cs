// Stand-in for the ElreVia IDE: its engine, commands, messages, options and library loader, in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.NavigatorControl;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.StandIn
{
    class ProfileInformation : IProfileInformation
    {
        public string ProfileName => "ElreVia";
    }

    /// <summary>The engine; its frame always shows the device tree.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A04}")]
    public class Engine : IEngine10, IEngine3, IOEMCustomization, IResourceManager, IFrame
    {
        public ICommandManager CommandManager => CM.Singleton.Get<CommandManager>();
        public IProjectManager Projects => CM.Singleton.Get<ObjectManager>();
        public IFrame Frame => this;
        public IResourceManager ResourceManager => this;
        public IOEMCustomization OEMCustomization => this;
        public string ProductPathComponent => "ElreVia";
        public object ActiveView { get; } = new DeviceTree();

        /// <summary>An icon embedded in the type's assembly, or null.</summary>
        public Icon GetIcon(Type type, string stResourceName)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
                return stream == null ? null : new Icon(stream);
        }

        class DeviceTree : INavigatorControl
        {
            public Guid StructuredViewGuid => new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        }
    }

    /// <summary>Runs commands by type guid and tells who listens that they ran.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A05}")]
    public class CommandManager : ICommandManager3
    {
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        public void ExecuteCommand(Guid typeGuid, string[] arguments)
        {
            ((IStandardCommand)CM.Singleton.Create(typeGuid)).ExecuteBatch(arguments);
            CommandExecuted?.Invoke(this, new CommandExecutedEventArgs(typeGuid, false));
        }
    }

    /// <summary>A command of the host's own; it is run by type guid, never shown in a menu.</summary>
    public abstract class HostCommand : IStandardCommand
    {
        public Guid Category => Guid.Empty;
        public abstract string Name { get; }
        public string Description => Name;
        public string ToolTipText => Name;
        public Icon SmallIcon => null;
        public Icon LargeIcon => null;
        public bool Enabled => true;
        public string[] BatchCommand => null;
        public void AddedToUI() { }
        public string[] CreateBatchArguments() => new string[0];
        public abstract void ExecuteBatch(string[] arguments);
        public bool IsVisible(bool bContextMenu) => false;
        public void RemovedFromUI() { }
    }

    /// <summary>
    /// Closes the primary project and makes a new one. With arguments as `add device` takes them
    /// (no parent), the new project holds that device with an application below it, added before the
    /// project becomes the primary one, as a project template is.
    /// </summary>
    [TypeGuid("{142063FF-039A-46ff-AFD8-16C0C4AFAACD}")]
    public class NewProjectCommand : HostCommand
    {
        public override string Name => "New Project";

        public override void ExecuteBatch(string[] arguments)
        {
            var objMgr = CM.Singleton.Get<ObjectManager>();
            objMgr.PrimaryProject = null;
            Project proj = objMgr.CreateProject();
            if (arguments.Length > 0)
            {
                Node plc = Host.Current.AddDevice(proj, arguments.ToList());
                objMgr.AddObject(proj.Handle, plc.ObjectGuid, Guid.NewGuid(), new Application(), "Application", -1);
            }
            objMgr.PrimaryProject = proj;
            Host.Current.Out.WriteLine($"new project {proj.Handle}");
        }
    }

    [TypeGuid("{024a0dc9-987d-42be-add4-5775c60d128a}")]
    public class CleanAllCommand : HostCommand
    {
        public override string Name => "Clean All";

        public override void ExecuteBatch(string[] arguments)
        {
            Host.Current.Out.WriteLine("clean all " + string.Join(" ", arguments));
        }
    }

    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A06}")]
    public class MessageService : IMessageServiceWithKeys
    {
        public void Error(string stMessage, string stMessageKey)
        {
            Host.Current.Out.WriteLine("error: " + stMessage);
        }
    }

    /// <summary>The messages by category; every category component is listed, with or without messages.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A07}")]
    public class MessageStorage : IMessageStorage
    {
        private readonly List<KeyValuePair<IMessageCategory, IMessage>> m_messages = new List<KeyValuePair<IMessageCategory, IMessage>>();

        public void AddMessage(IMessageCategory category, IMessage message)
        {
            m_messages.Add(new KeyValuePair<IMessageCategory, IMessage>(category, message));
        }

        public void Print(TextWriter output)
        {
            var categories = CM.Singleton.GetAll<IMessageCategory>().Select(c => c.Text).Concat(m_messages.Select(m => m.Key.Text)).Distinct();
            foreach (string stCategory in categories)
            {
                var messages = m_messages.Where(m => m.Key.Text == stCategory).ToList();
                output.WriteLine($"{stCategory}: {messages.Count} message(s)");
                foreach (var m in messages)
                    output.WriteLine($"  {m.Value.Severity.ToString().ToLowerInvariant()}: {m.Value.Text}");
            }
        }
    }

    /// <summary>An option key: values and sub keys by name, names ignoring case.</summary>
    public class OptionKey : IOptionKey
    {
        private readonly Dictionary<string, OptionKey> m_subKeys = new Dictionary<string, OptionKey>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public IOptionKey OpenSubKey(string stName) => m_subKeys.TryGetValue(stName, out OptionKey key) ? key : null;

        public IOptionKey CreateSubKey(string stName)
        {
            if (!m_subKeys.TryGetValue(stName, out OptionKey key))
                m_subKeys[stName] = key = new OptionKey();
            return key;
        }

        public bool HasValue(string stName, Type type) => m_values.TryGetValue(stName, out object value) && type.IsInstanceOfType(value);

        public object this[string stName]
        {
            get => m_values[stName];
            set => m_values[stName] = value;
        }

        public void DeleteValue(string stName) => m_values.Remove(stName);

        /// <summary>Writes a line "path\name=value" for each value below this key.</summary>
        public void Write(TextWriter writer, string stPath)
        {
            foreach (var v in m_values)
                writer.WriteLine($"{stPath}{v.Key}={(v.Value is byte[] bytes ? Convert.ToBase64String(bytes) : v.Value)}");
            foreach (var k in m_subKeys)
                k.Value.Write(writer, stPath + k.Key + "\\");
        }
    }

    /// <summary>The project options belong to the primary project; the machine options live as long as the host runs.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A08}")]
    public class OptionStorage : IOptionStorage
    {
        private readonly OptionKey m_machine = new OptionKey();

        /// <summary>Without a primary project the project root is a new, empty key each time.</summary>
        public IOptionKey GetRootKey(OptionRoot root)
        {
            if (root != OptionRoot.Project)
                return m_machine;
            return CM.Singleton.Get<ObjectManager>().PrimaryProject?.Options ?? new OptionKey();
        }

        /// <summary>Writes the project options as text.</summary>
        public void Save(int nFlags, Stream stream)
        {
            using (var writer = new StreamWriter(stream, new System.Text.UTF8Encoding(false), 1024, true))
                ((OptionKey)GetRootKey(OptionRoot.Project)).Write(writer, "");
        }
    }

    /// <summary>Loads placeholder libraries into applications and resolves placeholders.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A09}")]
    public class LibraryLoader : ILibraryLoader12
    {
        public Guid DefaultPlaceholderResolverTypeGuid => new Guid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A0A}");

        public void LoadSystemPlaceholderLibrary(string stPlaceholder, string stResolutionHint, int nProj, Guid applicationGuid, Guid resolverTypeGuid)
        {
            ((Application)CM.Singleton.Get<ObjectManager>().Find(nProj, applicationGuid).Object).Libraries[stPlaceholder] = stResolutionHint;
        }

        public void UnloadSystemPlaceholderLibrary(string stPlaceholder, int nProj, Guid applicationGuid, Guid resolverTypeGuid)
        {
            ((Application)CM.Singleton.Get<ObjectManager>().Find(nProj, applicationGuid).Object).Libraries.Remove(stPlaceholder);
        }
    }
}

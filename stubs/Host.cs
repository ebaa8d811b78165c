// Stand-in for the ElreVia IDE: the console host. It loads the plug-in from its own folder, registers the
// components, starts the system instances and then runs one command a line (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.LibraryLoader;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.StandIn
{
    public class Host
    {
        public const string PLUGIN_FILE = "PELTELOR.ElreVia.SoftMotion.dll";
        static readonly Guid CMD_NEW_PROJECT = new Guid("{142063FF-039A-46ff-AFD8-16C0C4AFAACD}");

        /// <summary>The running host; the stand-in's services write to its output.</summary>
        public static Host Current { get; private set; }

        private readonly IniFile m_config = new IniFile();
        private Assembly m_plugin;

        public Host(TextReader input, TextWriter output)
        {
            In = input;
            Out = output;
        }

        public TextReader In { get; }
        public TextWriter Out { get; }
        public CM Components { get; private set; }
        public ObjectManager Objects => Components.Get<ObjectManager>();

        /// <summary>
        /// Starts on the root folder, which also becomes the working folder, as the IDE runs in its
        /// installation folder; relative paths in its settings start there.
        /// </summary>
        public void Start(string stRootFolder)
        {
            Current = this;
            string stRoot = Path.GetFullPath(stRootFolder);
            Directory.SetCurrentDirectory(stRoot);
            ComponentManager.Singleton.RootFolder = stRoot;
            string stConfig = Path.Combine(stRoot, "Settings", "Host.ini");
            if (File.Exists(stConfig))
                m_config.Load(stConfig);
            CM.Singleton = Components = new CM(new ProfileInformation());
            Components.Register(typeof(Host).Assembly);
            // CodeBase, not Location: a test runner may run a shadow copy of the host.
            m_plugin = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath), PLUGIN_FILE));
            Components.Register(m_plugin);
            foreach (ISystemInstanceRequiresInitialization instance in Components.GetAll<ISystemInstanceRequiresInitialization>())
                instance.OnAllSystemInstancesAvailable();
        }

        /// <summary>The items of a comma separated entry of Settings/Host.ini; none without it.</summary>
        public string[] ConfigItems(string stSection, string stKey)
        {
            string stValue = m_config.ReadSection(stSection)?.GetSectionEntry(stKey)?.GetValue() ?? "";
            return stValue.Split(',').Select(st => st.Trim()).Where(st => st.Length > 0).ToArray();
        }

        /// <summary>The integers of a comma separated entry of Settings/Host.ini; none without it.</summary>
        public int[] ConfigIntegers(string stSection, string stKey) => ConfigItems(stSection, stKey).Select(ParseInt).ToArray();

        public void Run()
        {
            string stLine;
            while ((stLine = In.ReadLine()) != null)
                Execute(stLine);
        }

        /// <summary>Runs one command line; an error ends the command, not the host.</summary>
        public void Execute(string stLine)
        {
            List<string> words = Regex.Matches(stLine, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (words.Count == 0 || words[0].StartsWith("#"))
                return;
            try
            {
                Dispatch(words[0], words.Skip(1).ToList());
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException)
                    ex = ex.InnerException;
                Out.WriteLine($"failed: {ex.GetType().Name}: {ex.Message}");
            }
        }

        void Dispatch(string stCommand, List<string> args)
        {
            var commands = Components.Get<CommandManager>();
            switch (stCommand)
            {
                case "versions":
                    var versions = (IEnumerable<Version>)CallPlugin("ISoftMotionProfileMgr2", "AvailableVersions");
                    Out.WriteLine("available: " + string.Join(" ", versions));
                    Out.WriteLine("current: " + (CallPlugin("ISoftMotionProfileMgr2", "CurrentVersion") ?? "<none>"));
                    foreach (IVersionSelectionControlProvider provider in Components.GetAll<IVersionSelectionControlProvider>())
                        using (var control = provider.GetControl())
                            Out.WriteLine($"{provider.ProviderName}: new version available: {((IVersionSelectionControl)control).NewVersionAvailable(false)}");
                    break;
                case "options":
                    using (var dialog = new OptionsDialog(Components.GetAll<IOptionEditor>()))
                        Out.WriteLine("options: " + dialog.ShowDialog());
                    break;
                case "environment":
                    using (var dialog = new ProjectEnvironmentDialog(Components.GetAll<IVersionSelectionControlProvider>()))
                        Out.WriteLine("environment: " + dialog.ShowDialog());
                    break;
                case "resolve":
                    Guid resolver = Components.Get<LibraryLoader>().DefaultPlaceholderResolverTypeGuid;
                    foreach (ISecondLevelPlaceholderResolution2 resolution in Components.GetAll<ISecondLevelPlaceholderResolution2>())
                    {
                        string stLibrary = resolution.ResolvePlaceholder(null, resolver, args[0], null, out string stNamespace, out string stInfo);
                        Out.WriteLine(stLibrary == null ? args[0] + ": not resolved" : $"{args[0]}: {stLibrary} ({stInfo})");
                    }
                    break;
                case "archive" when args.Count == 2 && args[0] == "save":
                    new ProjectArchiver(this).Save(Primary, args[1]);
                    break;
                case "archive" when args.Count == 2 && args[0] == "extract":
                    new ProjectArchiver(this).Extract(args[1]);
                    break;
                case "messages":
                    Components.Get<MessageStorage>().Print(Out);
                    break;
                case "new":
                    commands.ExecuteCommand(CMD_NEW_PROJECT, args.ToArray());
                    break;
                case "add":
                    Add(args[0], args.Skip(1).ToList());
                    break;
                case "select":
                    Primary.SelectedSVNodes = args.Select(p => (Core.ISVNode)FindPath(p)).ToArray();
                    break;
                case "menu":
                case "context":
                    foreach (IStandardCommand cmd in Components.GetAll<IStandardCommand>())
                        if (cmd.IsVisible(stCommand == "context"))
                            Out.WriteLine(cmd.Name);
                    break;
                case "click":
                    IStandardCommand clicked = Components.GetAll<IStandardCommand>().First(c => c.Name == string.Join(" ", args));
                    commands.ExecuteCommand(CM.TypeGuidOf(clicked.GetType()), clicked.CreateBatchArguments());
                    break;
                case "update":
                    Node dev = FindPath(args[0]);
                    Components.Get<DeviceManager>().Update(dev, Identification(args.Skip(1).ToList()));
                    break;
                case "undo":
                    Out.WriteLine(Primary.UndoManager.UndoLast() is string stUndone ? "undone: " + stUndone : "nothing to undo");
                    break;
                case "tree":
                    foreach (Node root in Primary.Roots)
                        PrintTree(root, "");
                    break;
                default:
                    var words = new[] { stCommand }.Concat(args).ToList();
                    IStandardCommand batch = Components.GetAll<IStandardCommand>().FirstOrDefault(c => c.BatchCommand != null && words.Take(c.BatchCommand.Length).SequenceEqual(c.BatchCommand));
                    if (batch == null)
                        throw new ArgumentException("unknown command " + stCommand);
                    commands.ExecuteCommand(CM.TypeGuidOf(batch.GetType()), words.Skip(batch.BatchCommand.Length).ToArray());
                    break;
            }
        }

        Project Primary => Objects.PrimaryProject ?? throw new InvalidOperationException("no project; start one with new");

        /// <summary>add application|library|axis NAME under PATH, or add device as <see cref="AddDevice"/> takes it.</summary>
        void Add(string stKind, List<string> args)
        {
            if (stKind == "device")
            {
                AddDevice(Primary, args);
                return;
            }
            HostObject obj;
            switch (stKind)
            {
                case "application": obj = new Application(); break;
                case "library": obj = new LibraryManager(); break;
                case "axis": obj = new Axis(); break;
                default: throw new ArgumentException("unknown kind " + stKind);
            }
            if (args.Count != 3 || args[1] != "under")
                throw new ArgumentException($"add {stKind} NAME under PATH");
            Objects.AddObject(Primary.Handle, FindPath(args[2]).ObjectGuid, Guid.NewGuid(), obj, args[0], -1);
        }

        /// <summary>
        /// NAME TYPE ID VERSION [under PATH] [setting=value ...] [child=MODULETYPE ...]: settings are
        /// target settings of the identification, each child=MODULETYPE a child connector.
        /// </summary>
        public Node AddDevice(Project proj, List<string> args)
        {
            var dev = new Device(Identification(args.Skip(1).ToList()));
            Guid parent = Guid.Empty;
            for (int i = 4; i < args.Count; i++)
            {
                if (args[i] == "under")
                    parent = FindPath(proj, args[++i]).ObjectGuid;
                else if (args[i].StartsWith("child="))
                    dev.ConnectorList.Add(new Connector { ConnectorId = dev.ConnectorList.Count, ModuleType = ParseInt(args[i].Substring(6)), Interface = "", ConnectorRole = ConnectorRole.Child });
            }
            return Objects.Find(proj.Handle, Objects.AddObject(proj.Handle, parent, Guid.NewGuid(), dev, args[0], -1));
        }

        /// <summary>TYPE ID VERSION [setting=value ...]; the settings are stored for the identification.</summary>
        DeviceIdentification Identification(List<string> args)
        {
            var id = new DeviceIdentification(ParseInt(args[0]), args[1], args[2]);
            foreach (string stArg in args.Skip(3).Where(a => a.Contains('=') && !a.StartsWith("child=")))
                Components.Get<TargetSettingsManager>().Set(id, stArg.Substring(0, stArg.IndexOf('=')), stArg.Substring(stArg.IndexOf('=') + 1));
            return id;
        }

        static int ParseInt(string st) => st.StartsWith("0x") ? Convert.ToInt32(st.Substring(2), 16) : int.Parse(st);

        Node FindPath(string stPath) => FindPath(Primary, stPath);

        /// <summary>The object at the names from the root down, separated by '/'.</summary>
        Node FindPath(Project proj, string stPath)
        {
            return Objects.Find(proj.Handle, Objects.GetAllObjects(proj.Handle, stPath.Split('/')).FirstOrDefault()) ?? throw new ArgumentException("no object " + stPath);
        }

        void PrintTree(Node node, string stIndent)
        {
            string stLine = $"{stIndent}{node.Object.Kind} {node.Name}";
            if (node.Object is Device dev)
            {
                stLine += " " + dev.Identification;
                if (node.Parent == null)
                    stLine += " softmotion: " + ((bool)CallPlugin("ISoftMotionPLCSettings", "IsSoftMotionEnabled", dev) ? "enabled"
                        : (bool)CallPlugin("ISoftMotionPLCSettings", "IsSoftMotionDisabled", dev) ? "disabled" : "not enabled");
            }
            Out.WriteLine(stLine);
            foreach (string stDetail in node.Object.Details())
                Out.WriteLine($"{stIndent}  - {stDetail}");
            foreach (Node child in node.Children)
                PrintTree(child, stIndent + "  ");
        }

        /// <summary>The plug-in's own interfaces are not known when the host is built, so it calls them by name.</summary>
        public object CallPlugin(string stInterface, string stMember, params object[] args)
        {
            Type itf = m_plugin.GetType("PELTELOR.ElreVia.SoftMotion." + stInterface, true);
            object component = Components.Shared(Components.TypesOf(itf).First());
            PropertyInfo prop = itf.GetProperty(stMember);
            return prop != null ? prop.GetValue(component) : itf.GetMethod(stMember).Invoke(component, args);
        }
    }
}

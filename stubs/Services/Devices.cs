// Stand-in for the ElreVia IDE: devices with identification, connectors and target settings, the device
// factory, device update and the static SoftMotion editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceEditorSoftMotion;
using PELTELOR.ElreVia.DeviceObject;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.StandIn
{
    public class DeviceIdentification : IDeviceIdentification
    {
        public DeviceIdentification(int nType, string stId, string stVersion)
        {
            Type = nType;
            Id = stId;
            Version = stVersion;
        }

        public int Type { get; }
        public string Id { get; }
        public string Version { get; }
        public override string ToString() => $"{Type} \"{Id}\" {Version}";
    }

    public class Connector : HostObject, IConnector
    {
        public int ConnectorId { get; set; }
        public int ModuleType { get; set; }
        public string Interface { get; set; }
        public ConnectorRole ConnectorRole { get; set; }
        public override string Kind => "connector";
        public override string ToString() => $"connector {ConnectorId} {ModuleType} {Interface} {ConnectorRole.ToString().ToLowerInvariant()}";

        /// <summary>The devices that stand below the node in the tree.</summary>
        internal static IIoProvider[] IoChildren(Node node) => node.Children.Select(c => c.Object).OfType<IIoProvider>().ToArray();
    }

    /// <summary>A connector that is also an object in the tree; the devices below it are connected to it.</summary>
    public class ExplicitConnector : Connector, IExplicitConnector, IIoProvider
    {
        public IIoProvider[] Children => IoChildren(Node);
        public IMetaObject GetMetaObject() => Node;
    }

    /// <summary>
    /// A parent connector of a device's description. It is no object of its own: the devices below
    /// its device in the tree are connected to it.
    /// </summary>
    public class DescribedConnector : Connector, IIoProvider
    {
        public Device Device { get; set; }
        public IIoProvider[] Children => IoChildren(Device.Node);
        public IMetaObject GetMetaObject() => Device.Node;
    }

    public class Device : HostObject, IDeviceObject5, IGenericInterfaceExtensionProvider, IIoProvider
    {
        public Device(DeviceIdentification identification)
        {
            Identification = identification;
            Describe();
        }

        public DeviceIdentification Identification { get; set; }
        public List<Connector> ConnectorList { get; } = new List<Connector>();
        public ICollection Connectors => ConnectorList.ToArray();
        public IDeviceIdentification DeviceIdentification => Identification;
        public IDeviceIdentification DeviceIdentificationNoSimulation => Identification;
        public IIoProvider[] Children => Connector.IoChildren(Node);
        public IMetaObject GetMetaObject() => Node;
        public override string Kind => "device";
        public override IEnumerable<string> Details() => ConnectorList.Select(c => c.ToString());

        public bool IsFunctionAvailable(string stFunction) => stFunction == "AddConnector";

        /// <summary>
        /// Adds the connectors of the identification's description: Settings/Host.ini, section
        /// [Device TYPE "ID"], key ParentConnectors, "MODULETYPE INTERFACE" items separated by commas.
        /// </summary>
        internal void Describe()
        {
            foreach (string stItem in Host.Current.ConfigItems($"Device {Identification.Type} \"{Identification.Id}\"", "ParentConnectors"))
            {
                string[] parts = stItem.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ConnectorList.Add(new DescribedConnector { Device = this, ConnectorId = ConnectorList.Count, ModuleType = int.Parse(parts[0]), Interface = parts[1], ConnectorRole = ConnectorRole.Parent });
            }
        }

        /// <summary>
        /// AddConnector takes a Connector element; an explicit one also becomes a child object,
        /// named by its InterfaceName.
        /// </summary>
        public XmlDocument CallFunction(string stFunction, XmlDocument xmlIn)
        {
            if (stFunction != "AddConnector")
                throw new NotSupportedException(stFunction);
            XmlElement el = xmlIn.DocumentElement;
            bool bExplicit = el.GetAttribute("explicit") == "true";
            Connector con = bExplicit ? new ExplicitConnector() : new Connector();
            con.ConnectorId = int.Parse(el.GetAttribute("connectorId"));
            con.ModuleType = int.Parse(el.GetAttribute("moduleType"));
            con.Interface = el.GetAttribute("interface");
            con.ConnectorRole = el.GetAttribute("role") == "child" ? ConnectorRole.Child : ConnectorRole.Parent;
            ConnectorList.Add(con);
            if (bExplicit)
                CM.Singleton.Get<ObjectManager>().Attach(Node.Project, Node, new Node(Node.Project, Guid.NewGuid(), con, el["InterfaceName"]?.InnerText ?? con.Interface), -1);
            return null;
        }
    }

    /// <summary>Builds a device from {type, id, version, "", "0", project handle, parent guid}.</summary>
    [TypeGuid("{84d12aa5-3225-473b-9df6-18af40889bdf}")]
    public class DeviceFactory : IObjectFactory
    {
        public IObject Create(string[] arguments)
        {
            return new Device(new DeviceIdentification(int.Parse(arguments[0]), arguments[1], arguments[2]));
        }
    }

    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A02}")]
    public class DeviceManager : IDeviceManager
    {
        public event DeviceCancelEventHandler DeviceUpdating;
        public event DeviceEventHandler DeviceUpdated;

        /// <summary>
        /// Gives the device a new identification. Its connectors belong to the old one, so they are
        /// dropped, explicit ones with everything below them, and those of the new one are added.
        /// </summary>
        public void Update(Node node, DeviceIdentification identification)
        {
            DeviceUpdating?.Invoke(this, new DeviceCancelEventArgs(node.ProjectHandle, node.ObjectGuid));
            var dev = (Device)node.Object;
            dev.Identification = identification;
            foreach (Connector con in dev.ConnectorList)
                if (con.Node != null && node.Project.Nodes.ContainsKey(con.Node.ObjectGuid))
                    CM.Singleton.Get<ObjectManager>().Detach(con.Node);
            dev.ConnectorList.Clear();
            dev.Describe();
            DeviceUpdated?.Invoke(this, new DeviceEventArgs(node.ProjectHandle, node.ObjectGuid));
        }
    }

    /// <summary>Target settings per device identification, as the host's configuration gives them.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A03}")]
    public class TargetSettingsManager : ITargetSettingsManager2, ITargetSettingsRepository
    {
        private readonly Dictionary<string, TargetSettings> m_settings = new Dictionary<string, TargetSettings>();

        public ITargetSettingsRepository Settings => this;

        public void Set(IDeviceIdentification id, string stKey, string stValue)
        {
            if (!m_settings.TryGetValue(id.ToString(), out TargetSettings ts))
                m_settings[id.ToString()] = ts = new TargetSettings();
            ts.Values[stKey] = stValue;
        }

        /// <summary>The settings of the identification, or null when it has none.</summary>
        public ITargetSettings GetTargetSettingsById(IDeviceIdentification id)
        {
            return m_settings.TryGetValue(id.ToString(), out TargetSettings ts) ? ts : null;
        }

        public IRegisteredTargetSetting RegisterSetting(string stKey, int nDefault, string stDescription, string stDisplayName, object minimum, object maximum)
        {
            return new RegisteredSetting(stKey, nDefault);
        }

        class TargetSettings : ITargetSettings
        {
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        class RegisteredSetting : IRegisteredTargetSetting
        {
            private readonly string m_stKey;
            private readonly int m_nDefault;

            public RegisteredSetting(string stKey, int nDefault)
            {
                m_stKey = stKey;
                m_nDefault = nDefault;
            }

            public int GetIntValue(ITargetSettings targetSettings)
            {
                return targetSettings is TargetSettings ts && ts.Values.TryGetValue(m_stKey, out string st) && int.TryParse(st, out int n) ? n : m_nDefault;
            }
        }
    }

    /// <summary>
    /// The drive and encoder module types come from the host configuration, Settings/Host.ini,
    /// section [SoftMotion Editor], keys DriveModuleTypes and EncoderModuleTypes (comma separated).
    /// </summary>
    [TypeGuid("{C3D82A8D-DB08-49bc-8EDB-B2381E391579}")]
    public class StaticSoftMotionEditor : IStaticSoftMotionEditor4
    {
        private readonly int[] m_drives = Host.Current.ConfigIntegers("SoftMotion Editor", "DriveModuleTypes");
        private readonly int[] m_encoders = Host.Current.ConfigIntegers("SoftMotion Editor", "EncoderModuleTypes");

        public bool IsSMDriveModuleType(int nModuleType) => m_drives.Contains(nModuleType);
        public bool IsSMEncoderModuleType(int nModuleType) => m_encoders.Contains(nModuleType);
    }
}

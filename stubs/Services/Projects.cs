// Stand-in for the ElreVia IDE: projects, their object trees and undo, all in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditorSoftMotion;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.WorkspaceObject;

namespace PELTELOR.ElreVia.StandIn
{
    /// <summary>An object in a project tree: its meta object, its stub and its node in the device tree.</summary>
    public class Node : IMetaObject, IMetaObjectStub, ISVNode
    {
        public Node(Project project, Guid guid, HostObject obj, string stName)
        {
            Project = project;
            ObjectGuid = guid;
            Object = obj;
            Name = stName;
        }

        public Project Project { get; }
        public Node Parent { get; internal set; }
        public List<Node> Children { get; } = new List<Node>();
        public int ProjectHandle => Project.Handle;
        public Guid ObjectGuid { get; }
        public Guid ParentObjectGuid => Parent?.ObjectGuid ?? Guid.Empty;
        public string Name { get; }
        public HostObject Object { get; }
        IObject IMetaObject.Object => Object;
        public Guid[] SubObjectGuids => Children.Select(c => c.ObjectGuid).ToArray();
        public Type ObjectType => Object.GetType();
        bool ISVNode.IsFolder => false;
        ISVNode ISVNode.Parent => Parent;
        public IMetaObjectStub GetMetaObjectStub() => this;

        /// <summary>This node and all below it, parents before children.</summary>
        public IEnumerable<Node> Subtree() => new[] { this }.Concat(Children.SelectMany(c => c.Subtree()));

        public IEnumerable<string> NamePath() => Parent == null ? new[] { Name } : Parent.NamePath().Concat(new[] { Name });
    }

    /// <summary>The objects of the host; each knows the node it stands at while it is in a project.</summary>
    public abstract class HostObject : IObject
    {
        public Node Node { get; internal set; }
        public IMetaObject MetaObject => Node;
        public abstract string Kind { get; }

        /// <summary>The lines the tree shows below the object.</summary>
        public virtual IEnumerable<string> Details() => Enumerable.Empty<string>();
    }

    public class Application : HostObject, IApplicationObject
    {
        /// <summary>The placeholder libraries loaded, with their resolution hints.</summary>
        public SortedDictionary<string, string> Libraries { get; } = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public override string Kind => "application";
        public override IEnumerable<string> Details() => Libraries.Select(l => $"library {l.Key}: {l.Value}");
    }

    public class LibraryManager : HostObject, ILibManObject
    {
        public override string Kind => "library manager";
    }

    public class Axis : HostObject, ISoftMotionObject
    {
        public override string Kind => "axis";
    }

    public class Workspace : HostObject, IWorkspaceObject
    {
        public byte[] OptionData { get; set; }
        public override string Kind => "workspace";
        public override IEnumerable<string> Details() => new[] { $"option data: {OptionData?.Length ?? 0} bytes" };
    }

    public class Project : IProject
    {
        public Project(int nHandle)
        {
            Handle = nHandle;
        }

        public int Handle { get; }
        public bool Dirty { get; set; }
        public ISVNode[] SelectedSVNodes { get; set; } = new ISVNode[0];
        public Dictionary<Guid, Node> Nodes { get; } = new Dictionary<Guid, Node>();
        public List<Node> Roots { get; } = new List<Node>();
        public UndoManager UndoManager { get; } = new UndoManager();
        public OptionKey Options { get; } = new OptionKey();

        /// <summary>The host keeps projects in memory only, so saving just clears the dirty flag.</summary>
        public void Save()
        {
            Dirty = false;
        }
    }

    /// <summary>An action of the host's own, such as adding an object.</summary>
    class HostAction : IUndoableAction
    {
        private readonly Action m_undo, m_redo;

        public HostAction(string stDescription, Action undo, Action redo)
        {
            Description = stDescription;
            m_undo = undo;
            m_redo = redo;
        }

        public string Description { get; }
        public bool Merge(IUndoableAction action) => false;
        public object Redo() { m_redo(); return null; }
        public object Undo() { m_undo(); return null; }
    }

    /// <summary>Keeps groups of actions; a compound action makes one group of all actions added while it is open.</summary>
    public class UndoManager : IUndoManager
    {
        private readonly List<KeyValuePair<string, List<IUndoableAction>>> m_groups = new List<KeyValuePair<string, List<IUndoableAction>>>();
        private List<IUndoableAction> m_open;
        private string m_stOpen;
        private int m_nDepth;
        private bool m_bUndoing;

        public void BeginCompoundAction(string stDescription)
        {
            if (m_nDepth++ == 0)
            {
                m_open = new List<IUndoableAction>();
                m_stOpen = stDescription;
            }
        }

        public void EndCompoundAction()
        {
            if (--m_nDepth == 0 && m_open.Count > 0)
                m_groups.Add(new KeyValuePair<string, List<IUndoableAction>>(m_stOpen, m_open));
        }

        /// <summary>Actions that undoing itself causes are not recorded.</summary>
        public void AddAction(IUndoableAction action)
        {
            if (m_bUndoing)
                return;
            if (m_nDepth > 0)
                m_open.Add(action);
            else
                m_groups.Add(new KeyValuePair<string, List<IUndoableAction>>(action.Description, new List<IUndoableAction> { action }));
        }

        /// <summary>Undoes the actions of the last group, last first; returns its description, or null when there is none.</summary>
        public string UndoLast()
        {
            if (m_groups.Count == 0)
                return null;
            var group = m_groups[m_groups.Count - 1];
            m_groups.RemoveAt(m_groups.Count - 1);
            m_bUndoing = true;
            try
            {
                for (int i = group.Value.Count - 1; i >= 0; i--)
                    group.Value[i].Undo();
            }
            finally
            {
                m_bUndoing = false;
            }
            return group.Key;
        }
    }

    /// <summary>The projects and their objects. Adding and removing objects is recorded for undo.</summary>
    [TypeGuid("{5F0C6E64-3B7A-4C55-9B9E-6E1F0B2B7A01}")]
    public class ObjectManager : IObjectManager8, IProjectManager
    {
        public static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{6470a90f-b7cb-43ac-9ae5-94b2338b4573}");

        private readonly Dictionary<int, Project> m_projects = new Dictionary<int, Project>();

        public event ObjectEventHandler ObjectAdded;

        public Project PrimaryProject { get; set; }
        IProject IProjectManager.PrimaryProject => PrimaryProject;

        /// <summary>A new project holding its workspace object.</summary>
        public Project CreateProject()
        {
            var proj = new Project(m_projects.Count + 1);
            m_projects[proj.Handle] = proj;
            Attach(proj, null, new Node(proj, GUID_WORKSPACEOBJECT, new Workspace(), "Workspace"), -1);
            return proj;
        }

        public Node Find(int nProj, Guid guid)
        {
            return m_projects.TryGetValue(nProj, out Project proj) && proj.Nodes.TryGetValue(guid, out Node node) ? node : null;
        }

        public IEnumerable<Node> AllNodes(int nProj)
        {
            return m_projects.TryGetValue(nProj, out Project proj) ? proj.Roots.SelectMany(r => r.Subtree()) : Enumerable.Empty<Node>();
        }

        public IMetaObjectStub GetMetaObjectStub(int nProj, Guid guid) => Find(nProj, guid);

        public Guid[] GetAllObjects(int nProj) => AllNodes(nProj).Select(n => n.ObjectGuid).ToArray();

        /// <summary>The objects whose names from the root down are the given path.</summary>
        public Guid[] GetAllObjects(int nProj, string[] namePath)
        {
            return AllNodes(nProj).Where(n => n.NamePath().SequenceEqual(namePath)).Select(n => n.ObjectGuid).ToArray();
        }

        public IMetaObject GetObjectToRead(int nProj, Guid guid) => Find(nProj, guid);

        public IMetaObject GetObjectToModify(int nProj, Guid guid) => Find(nProj, guid);

        public void SetObject(IMetaObject mo, bool bNotify, object hint)
        {
            ((Node)mo).Project.Dirty = true;
        }

        public Guid AddObject(int nProj, Guid parentGuid, Guid guid, IObject obj, string stName, int nIndex)
        {
            Project proj = m_projects[nProj];
            Node parent = parentGuid == Guid.Empty ? null : proj.Nodes[parentGuid];
            var node = new Node(proj, guid, (HostObject)obj, stName);
            Attach(proj, parent, node, nIndex);
            proj.UndoManager.AddAction(new HostAction("Add " + stName, () => Detach(node), () => Attach(proj, parent, node, nIndex)));
            ObjectAdded?.Invoke(this, new ObjectEventArgs(nProj, guid));
            return guid;
        }

        public Guid AddObjectUnchecked(int nProj, Guid parentGuid, Guid guid, IObject obj, string stName, int nIndex)
        {
            return AddObject(nProj, parentGuid, guid, obj, stName, nIndex);
        }

        public void RemoveObjectWithoutParentCheck(int nProj, Guid guid)
        {
            Node node = Find(nProj, guid);
            Node parent = node.Parent;
            int nIndex = Detach(node);
            node.Project.UndoManager.AddAction(new HostAction("Remove " + node.Name, () => Attach(node.Project, parent, node, nIndex), () => Detach(node)));
        }

        public bool ExistsObject(int nProj, Guid guid) => Find(nProj, guid) != null;

        public IUndoManager GetUndoManager(int nProj) => m_projects[nProj].UndoManager;

        /// <summary>Puts the node with its subtree below the parent (a root for null), at the index or last.</summary>
        public void Attach(Project proj, Node parent, Node node, int nIndex)
        {
            List<Node> siblings = parent?.Children ?? proj.Roots;
            siblings.Insert(nIndex < 0 || nIndex > siblings.Count ? siblings.Count : nIndex, node);
            node.Parent = parent;
            foreach (Node n in node.Subtree())
            {
                proj.Nodes[n.ObjectGuid] = n;
                n.Object.Node = n;
            }
            proj.Dirty = true;
        }

        /// <summary>Takes the node with its subtree out of its project; returns the index it had.</summary>
        public int Detach(Node node)
        {
            List<Node> siblings = node.Parent?.Children ?? node.Project.Roots;
            int nIndex = siblings.IndexOf(node);
            siblings.RemoveAt(nIndex);
            foreach (Node n in node.Subtree())
                node.Project.Nodes.Remove(n.ObjectGuid);
            node.Project.Dirty = true;
            return nIndex;
        }
    }
}

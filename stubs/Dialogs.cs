// Stand-in for the ElreVia IDE: its Options and Project Environment dialogs (Windows Forms).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.VersionCompatibilityManager;

namespace PELTELOR.ElreVia.StandIn
{
    /// <summary>A dialog with OK and Cancel, a message line and a content area above them.</summary>
    public abstract class HostDialog : Form
    {
        protected readonly Panel m_content = new Panel { Dock = DockStyle.Fill };
        protected readonly FlowLayoutPanel m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        private readonly Label m_message = new Label { Dock = DockStyle.Bottom, Height = 40, ForeColor = Color.DarkRed };

        protected HostDialog(string stTitle, Size size)
        {
            Text = stTitle;
            ClientSize = size;
            StartPosition = FormStartPosition.CenterScreen;
            AddButton("Cancel", Cancel);
            AddButton("OK", () => Ok());
            Controls.Add(m_content);
            Controls.Add(m_message);
            Controls.Add(m_buttons);
        }

        public string Message
        {
            get => m_message.Text;
            protected set => m_message.Text = value;
        }

        protected void AddButton(string stText, System.Action action)
        {
            var button = new Button { Text = stText, AutoSize = true };
            button.Click += (s, e) => action();
            m_buttons.Controls.Add(button);
        }

        /// <summary>Saves and closes; false when a page refused and the dialog stays open.</summary>
        public bool Ok()
        {
            if (!Save())
                return false;
            DialogResult = DialogResult.OK;
            return true;
        }

        public virtual void Cancel()
        {
            DialogResult = DialogResult.Cancel;
        }

        protected abstract bool Save();
    }

    /// <summary>The Options dialog: a page per option editor, listed by its name and small icon.</summary>
    public class OptionsDialog : HostDialog
    {
        private readonly ListView m_list = new ListView { Dock = DockStyle.Left, Width = 170, View = View.List, MultiSelect = false, HideSelection = false };
        private readonly List<KeyValuePair<IOptionEditor, Control>> m_pages = new List<KeyValuePair<IOptionEditor, Control>>();

        public OptionsDialog(IEnumerable<IOptionEditor> editors) : base("Options", new Size(620, 360))
        {
            m_list.SmallImageList = new ImageList();
            foreach (IOptionEditor editor in editors)
            {
                Control control = editor.CreateControl();
                control.Dock = DockStyle.Fill;
                control.Visible = false;
                m_content.Controls.Add(control);
                m_pages.Add(new KeyValuePair<IOptionEditor, Control>(editor, control));
                if (editor.SmallIcon != null)
                    m_list.SmallImageList.Images.Add(editor.SmallIcon);
                m_list.Items.Add(new ListViewItem(editor.Name, editor.SmallIcon != null ? m_list.SmallImageList.Images.Count - 1 : -1));
            }
            m_list.SelectedIndexChanged += (s, e) => { if (m_list.SelectedIndices.Count == 1) ShowPage(m_list.SelectedIndices[0]); };
            Controls.Add(m_list);
            if (m_pages.Count > 0)
                ShowPage(0);
        }

        public IEnumerable<string> PageNames => m_pages.Select(p => p.Key.Name);
        public Control Page(string stName) => m_pages.First(p => p.Key.Name == stName).Value;

        void ShowPage(int nIndex)
        {
            for (int i = 0; i < m_pages.Count; i++)
                m_pages[i].Value.Visible = i == nIndex;
            m_list.Items[nIndex].Selected = true;
        }

        /// <summary>Each page saves; the first that refuses is shown with its message and its failed control focused.</summary>
        protected override bool Save()
        {
            for (int i = 0; i < m_pages.Count; i++)
            {
                string stMessage = null;
                Control failed = null;
                if (!m_pages[i].Key.Save(m_pages[i].Value, ref stMessage, ref failed))
                {
                    Message = stMessage;
                    ShowPage(i);
                    failed?.Focus();
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>The Project Environment dialog: a tab per version selection provider.</summary>
    public class ProjectEnvironmentDialog : HostDialog
    {
        private readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly List<KeyValuePair<string, IVersionSelectionControl>> m_pages = new List<KeyValuePair<string, IVersionSelectionControl>>();

        /// <summary>Each provider's control is initialized as the dialog opens.</summary>
        public ProjectEnvironmentDialog(IEnumerable<IVersionSelectionControlProvider> providers) : base("Project Environment", new Size(620, 600))
        {
            foreach (IVersionSelectionControlProvider provider in providers)
            {
                UserControl control = provider.GetControl();
                control.Dock = DockStyle.Fill;
                var tab = new TabPage(provider.ProviderName);
                tab.Controls.Add(control);
                m_tabs.TabPages.Add(tab);
                m_pages.Add(new KeyValuePair<string, IVersionSelectionControl>(provider.ProviderName, (IVersionSelectionControl)control));
                ((IVersionSelectionControl)control).Initialize();
            }
            m_content.Controls.Add(m_tabs);
            AddButton("Set all to newest", () => SetAllToNewest());
        }

        public Control Page(string stName) => (Control)m_pages.First(p => p.Key == stName).Value;

        /// <summary>Asks each page to select its newest versions and shows what they reported, "old → new".</summary>
        public string SetAllToNewest()
        {
            Message = string.Join("\n", m_pages.Select(p => p.Key + ": " + (p.Value.SetAllItemsToNewestVersion() is Dictionary<string, string> changes
                ? string.Join(", ", changes.Select(c => $"{c.Key} → {c.Value}")) : "up to date")));
            return Message;
        }

        protected override bool Save()
        {
            foreach (var page in m_pages)
                page.Value.Save();
            return true;
        }

        public override void Cancel()
        {
            foreach (var page in m_pages)
                page.Value.Cancel();
            base.Cancel();
        }
    }
}

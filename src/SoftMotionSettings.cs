using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// Version selection control.
    /// </summary>
    /// <remarks>
    /// Control is used by <see cref="SoftMotionSettingsEditor">Soft Motion settings editor</see>.
    /// </remarks>
    public partial class SoftMotionSettings : UserControl
    {
        /// <summary>
        /// Method constructs an instance of SoftMotionSettings.
        /// </summary>
        public SoftMotionSettings()
        {
            InitializeComponent();
            IEnumerable<Version> versions = APEnvironment.SoftMotionProfileMgr.AvailableVersions;
            Version vSoftMotion = SoftMotionVersion.GetVersion();
            // add all available versions in combo box
            m_cbVersions.BeginUpdate();
            // The first entry stands for "version not set". It is selected only when no version is
            // configured, and it is the only available entry that has no version.
            m_cbVersions.Items.Add(new VersionItem(null, true));
            int idxSelected;
            if (vSoftMotion == null)
                idxSelected = 0;   // indicates Version not set
            else
                idxSelected = -1;
            // If the configured version matches no listed one, it is added as an unavailable entry
            // just before the first listed version lower than it. Example: listed 4.2, 4.0, 3.5
            // and configured 4.1 give [none, 4.2, 4.1 (not available), 4.0, 3.5] with index 2
            // selected.
            foreach (Version v in versions)
            {
                if (vSoftMotion == v)
                    idxSelected = m_cbVersions.Items.Count;
                else if (vSoftMotion != null && vSoftMotion > v && idxSelected == -1)
                {
                    idxSelected = m_cbVersions.Items.Count;
                    m_cbVersions.Items.Add(new VersionItem(vSoftMotion, false));
                }
                m_cbVersions.Items.Add(new VersionItem(v, true));
            }
            m_cbVersions.EndUpdate();
            // An index of -1 leaves nothing selected. This happens when the configured version is
            // lower than every listed one, and the "not available" label is then shown.
            m_cbVersions.SelectedIndex = idxSelected;
            // label is shown only if the selected version is not available
            m_lbVersionNotavailable.Visible = !SelectedVersionAvailable;
        }

        /// <summary>
        /// False when nothing is selected or when the selection is the unavailable configured
        /// version.
        /// </summary>
        private bool SelectedVersionAvailable
        {
            get
            {
                VersionItem item = m_cbVersions.SelectedItem as VersionItem;
                return item != null && item.Available;
            }
        }

        /// <summary>
        /// Method validates values of the control.
        /// </summary>
        /// <param name="stMessage">[out] Message in case of invalid data.</param>
        /// <param name="failedControl">[out] Control with invalid data.</param>
        /// <returns>True if values are valid else false.</returns>
        /// <remarks>
        /// Validate method is called by client of <see cref="IOptionEditor"/> interface,
        /// i.e. by options dialog when OK button is pressed (by <see cref="IOptionEditor.Save"/> method).
        /// </remarks>
        internal bool Validate(ref string stMessage, ref Control failedControl)
        {
            Version v;
            // A null selection means the typed text matches no entry. It is rejected even when it
            // parses as a version; the parse only picks the message.
            if (m_cbVersions.SelectedItem == null) // not from list
            {
                failedControl = m_cbVersions;
                if (string.IsNullOrEmpty(m_cbVersions.Text))
                    stMessage = Strings.Settings_VersionEmpty;
                else if (!Version.TryParse(m_cbVersions.Text, out v))
                    stMessage = string.Format(Strings.Settigns_VersionInvalid_1, m_cbVersions.Text);
                else if (v != null)
                    stMessage = string.Format(Strings.Settings_VersionNotAvailable_1, v.ToString());
                else
                    stMessage = string.Format(Strings.Settings_VersionUnexpectedError_1, m_cbVersions.Text);
                return false;   // wrong input
            }
            VersionItem item = (VersionItem)m_cbVersions.SelectedItem;
            // The configured-but-unavailable entry is refused, so the user has to pick another
            // entry before the dialog accepts.
            if (!item.Available)
            {
                failedControl = m_cbVersions;
                stMessage = string.Format(Strings.Settings_VersionNotAvailable_1, item.Version);
                return false;
            }
            // Validation also stores the result. Choosing the "not set" entry passes a null
            // version.
            SoftMotionVersion.SetVersion(item.Version);
            return true; // ok
        }

        private void m_cbVersions_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_lbVersionNotavailable.Visible = !SelectedVersionAvailable;
        }
    }

    internal class VersionItem
    {
        private readonly Version m_version;
        private readonly bool m_bAvailable;

        public VersionItem(Version v, bool bAvailable)
        {
            // Unavailable items always carry a version, so ToString can always format it.
            if (!bAvailable && v == null) // combination not supported (yet?)
                throw new ArgumentException();
            m_version = v;
            m_bAvailable = bAvailable;
        }

        public Version Version { get { return m_version; } }
        public bool Available { get { return m_bAvailable; } }

        public override string ToString()
        {
            if (m_version == null)
                return Strings.VersionNotSet;
            else if (m_bAvailable)
                return m_version.ToString();
            else
                return string.Format("{0} ({1})", m_version, Strings.Info_VersionNotAvailable);
        }
    }
}

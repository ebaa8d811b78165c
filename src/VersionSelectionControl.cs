/*
 * Offers a choice of which Soft Motion version to update to. The combo box lists a "do not update"
 * entry, followed by each available version newer than the current one. The constructor calls
 * InitVersions, which sets the current version, the newest version and the list. Initialize, Save
 * and SetAllItemsToNewestVersion all read these fields. Save writes only a chosen target version,
 * through SoftMotionVersion.SetVersion.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SoftMotion
{
    public partial class VersionSelectionControl : UserControl, IVersionSelectionControl
    {
        private Version m_vNewest;          // default version for new plc's
        private Version m_vCurrent;         // version to save
        IEnumerable<Version> m_versions;    // available versions

        public VersionSelectionControl()
        {
            InitializeComponent();
            InitVersions();
        }

        /// <summary>
        /// Returns whether a new motion version is available or not.
        /// </summary>
        public bool NewVersionAvailable(bool bAutomaticUpdate)
        {
            return m_vCurrent == null || m_vCurrent < m_vNewest;
        }

        private void InitVersions()
        {
            m_versions = APEnvironment.SoftMotionProfileMgr.AvailableVersions;
            // This lower bound lets the loop find the maximum. Initialize treats it as "none
            // available".
            m_vNewest = new Version(0, 0, 0, 0);
            m_vCurrent = SoftMotionVersion.GetVersion();

            m_cbVersions.BeginUpdate();
            m_cbVersions.Items.Add(new UpdateToVersionItem(null));
            foreach (Version v in m_versions)
            {
                // Example: current 1.2 with available 1.1, 1.3 and 1.4 gives the items "do not
                // update", 1.3 and 1.4. If the current version is null, every version is listed.
                if (m_vCurrent == null || v > m_vCurrent)
                    m_cbVersions.Items.Add(new UpdateToVersionItem(v));
                if (v > m_vNewest)
                    m_vNewest = v;
            }
            // Selecting the null item by default means Save changes nothing unless the user picks
            // a version.
            m_cbVersions.SelectedIndex = 0;
            m_cbVersions.EndUpdate();
        }

        #region IVersionSelectionControl Members

        public void Initialize()
        {
            if (m_vCurrent == null)
                m_lbCurrentVersion.Text = Strings.VersionNotSet;
            else
                m_lbCurrentVersion.Text = m_vCurrent.ToString();
            if (m_vNewest > new Version(0, 0, 0, 0))
                m_lbRecommendedVersion.Text = m_vNewest.ToString();
            else
                m_lbRecommendedVersion.Text = "";

            // The checks run in order. A current version missing from the available list is
            // reported before the up-to-date comparison.
            if (m_vCurrent == null)
                m_lbNote.Text = String.Format(Strings.Info_VersionNotSet_1, m_vNewest);
            else if (!Fun.Exists(m_versions, v => v == m_vCurrent))
                m_lbNote.Text = String.Format(Strings.Info_VersionNotAvailable_2, m_vCurrent, m_vNewest);
            else if (m_vCurrent == m_vNewest)
                m_lbNote.Text = Strings.Info_VersionUpToDate;
            else
                m_lbNote.Text = String.Format(Strings.Info_VersionOutdated_1, m_vNewest);
        }

        public void Save()
        {
            UpdateToVersionItem v = m_cbVersions.SelectedItem as UpdateToVersionItem;
            // The null item stands for "do not update", so it leaves the stored version untouched.
            if (v != null && v.UpdateToVersion != null)
                SoftMotionVersion.SetVersion(v.UpdateToVersion);
        }

        public void Cancel()
        {
        }

        public Dictionary<string, string> SetAllItemsToNewestVersion()
        {
            if (m_vNewest != m_vCurrent)
            {
                // Returns dictionary with: VersionText, NewVersionInfo
                Dictionary<string, string> info = new Dictionary<string, string>();
                // The key is the label text set by Initialize, and the value is the newest
                // version.
                info.Add(m_lbCurrentVersion.Text, m_vNewest.ToString());

                // Index 1 is the first newer version in list order. If only the null item exists,
                // Math.Min selects index 0.
                if (m_cbVersions.Items.Count != 0)
                    m_cbVersions.SelectedIndex = Math.Min(m_cbVersions.Items.Count - 1, 1);
                return info;
            }

            return null;
        }
        #endregion
    }

    internal class UpdateToVersionItem
    {
        private readonly Version m_version;

        public UpdateToVersionItem(Version v)
        {
            m_version = v;
        }

        public override string ToString()
        {
            if (m_version == null)
                return Strings.DoNotUpdate;
            else
                return string.Format(Strings.UpdateVersion_To_1, m_version);
        }

        public Version UpdateToVersion { get { return m_version; } }
    }
}

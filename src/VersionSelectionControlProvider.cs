using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VersionCompatibilityManager;

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// Provides version selection control to display on 'Options' dialog,
    /// which is responsible for selecting Soft Motion Version.
    /// </summary>
    [TypeGuid("{7DD40265-EC76-4F1A-B7D2-C317E8393613}")]
    public class VersionSelectionControlProvider : IVersionSelectionControlProvider
    {
        #region IVersionSelectionControlProvider Members

        public UserControl GetControl( )
        {
            // A new control is made per call. It reads the versions when constructed.
            return new VersionSelectionControl();
        }

        public string ProviderName
        {
            get { return Strings.VersionSelection_SoftMotionVersion; }
        }

        #endregion
    }
}

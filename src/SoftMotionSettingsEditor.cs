using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// Soft Motion settings editor.
    /// </summary>
    [TypeGuid("{0E510244-4C53-4BC6-9ECD-D04FFA3820E7}")]
    public class SoftMotionSettingsEditor : IOptionEditor
    {
        /// <summary>
        /// Indicates root object for Soft Motion settings editor.
        /// </summary>
        public OptionRoot OptionRoot
        {
            get { return OptionRoot.DEFAULT; }
        }

        /// <summary>
        /// Method gets name of the Soft Motion settings editor.
        /// </summary>
        public string Name
        {
            get { return Strings.SoftMotionSettings_Name; }
        }

        /// <summary>
        /// Method gets description of the Soft Motion settings editor.
        /// </summary>
        public string Description
        {
            get { return Strings.SoftMotionSettings_Descriptions; }
        }

        /// <summary>
        /// Method gets small icon of the Soft Motion settings editor.
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return APEnvironment.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.SoftMotion.Resources.SoftMotion.ico");
            }
        }
        /// <summary>
        /// Method gets large icon of the Soft Motion settings editor.
        /// </summary>
        public Icon LargeIcon
        {
            // The small icon is reused as the large icon.
            get { return SmallIcon; }
        }

        /// <summary>
        /// Method creates control for the Soft Motion settings editor.
        /// </summary>
        public Control CreateControl()
        {
            // Save casts its control back to SoftMotionSettings, so only controls created here may
            // be passed to it. Each new control reads the current version in its constructor.
            return new SoftMotionSettings();
        }

        /// <summary>
        /// Method saves Soft Motion settings.
        /// </summary>
        public bool Save(Control control, ref string stMessage, ref Control failedControl)
        {
            // validate data only
            return ((SoftMotionSettings)control).Validate(ref stMessage, ref failedControl);
        }
    }
}

/*
 * Declares the target setting that decides whether SoftMotion starts enabled for a device.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region class LocalTargetSettings
    [TypeGuid("{DAF115AB-E4D1-4612-99E5-A44E8690F1C6}")]
    internal class LocalTargetSettings : ITargetSettingsUser
    {
        /// <summary>
        /// Each read registers the setting through the target settings manager with default 0 and
        /// the 0/1 description, and returns the registration.
        /// </summary>
        internal static IRegisteredTargetSetting SoftMotion
        {
            get
            {
                return ((ITargetSettingsManager2)(APEnvironment.TargetSettingsMgr)).RegisterSetting("softmotion\\enabled",
                    0,	// default	
					//description
                    "Defines whether SoftMotion is enabled by default for this device:\r\n" +
                    "                0: SoftMotion is not enabled for this device. It can be enabled by a command.  [Default]\r\n" +
                    "                1: SoftMotion is enabled for this device.  Use this value for motion controllers.",
                    String.Empty,
                    null,
                    null);
            }
        }
    }
    #endregion class LocalTargetSettings
}

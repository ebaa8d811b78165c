using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditorSoftMotion;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region interface ISoftMotionProfileMgr
    /// <summary>
    /// Gives access to the SoftMotion version: the newest known version, a setter that applies it,
    /// and a version marked as incompatible.
    /// </summary>
    public interface ISoftMotionProfileMgr
    {
        System.Version GetNewestVersion();
        void SetNewestVersion();
        System.Version IncompatibleVersion { get; set; }
    } //ISoftMotionProfileMgr
    #endregion
}

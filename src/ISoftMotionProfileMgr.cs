using System;
using System.Collections.Generic;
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

    #region interface ISoftMotionProfileMgr2
    /// <summary>
    /// Adds the version of the primary project, the versions the profiles offer (newest first) and
    /// an event raised when the version changes.
    /// </summary>
    public interface ISoftMotionProfileMgr2 : ISoftMotionProfileMgr
    {
        System.Version CurrentVersion { get; set; }
        IEnumerable<System.Version> AvailableVersions { get; }
        event EventHandler<SoftMotionVersionChangeEventArgs> VersionChanged;
    } //ISoftMotionProfileMgr2
    #endregion
}

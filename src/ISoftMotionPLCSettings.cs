using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region interface ISoftMotionPLCSettings
    /// <summary>
    /// Tells other components whether SoftMotion is enabled (a motion PLC or a PLC with the general
    /// axis pool) or disabled (by a disable hook) on a device.
    /// </summary>
    public interface ISoftMotionPLCSettings
    {
        bool IsSoftMotionEnabled(IDeviceObject5 dev);
        bool IsSoftMotionDisabled(IDeviceObject5 dev);
    } //ISoftMotionPLCSettings
    #endregion

    #region interface ISoftMotionDisableHook
    /// <summary>
    /// Handed in by other plug-ins: a hook that returns true disables SoftMotion on the device.
    /// </summary>
    public interface ISoftMotionDisableHook
    {
        bool IsSoftMotionDisabled(IDeviceObject5 dev);
    } //ISoftMotionDisableHook
    #endregion
}

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// The states in which a Control V3PLC can be for Soft Motion.
    /// </summary>
    public enum ESoftMotionPLCStatus
    {
        /// <summary>
        /// Underlying values follow declaration order, from Disabled = 0 to MotionPLC = 3.
        /// </summary>
        Disabled,
        Possible,
        Enabled,
        MotionPLC, // Control V3 with SoftMotion
    }
}

/*
 * Undoable action that switches a device's SoftMotion status through
 * DeviceUpdate.OnSoftMotionStatusChanged: Redo reports Possible to Enabled, and Undo reports the
 * reverse. The device is kept by project handle and GUID and looked up on each call, so either
 * direction is skipped once the device no longer exists.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.SoftMotion
{
    class UndoActionAddMotionLibs : IUndoableAction
    {
        readonly int m_nProj;
        System.Guid m_gdDevice;

        public UndoActionAddMotionLibs(IDeviceObject dev)
        {
            m_nProj = dev.MetaObject.ProjectHandle;
            m_gdDevice = dev.MetaObject.ObjectGuid;
        }

        #region IUndoableAction Members

        public string Description
        {
            get { return "Add Motion Libs"; }
        }

        public bool Merge(IUndoableAction action)
        {
            return false;
        }

        public object Redo()
        {
            if (!OH.Exists(m_nProj, m_gdDevice)) return null;
            DeviceUpdate.OnSoftMotionStatusChanged(OH.GetStub(m_nProj, m_gdDevice), ESoftMotionPLCStatus.Possible, ESoftMotionPLCStatus.Enabled);
            return null;
        }

        public object Undo()
        {
            if (!OH.Exists(m_nProj, m_gdDevice)) return null;
            DeviceUpdate.OnSoftMotionStatusChanged(OH.GetStub(m_nProj, m_gdDevice), ESoftMotionPLCStatus.Enabled, ESoftMotionPLCStatus.Possible);
            return null;
        }

        #endregion
    }
}

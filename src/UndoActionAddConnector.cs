/*
 * Undoable action that adds a connector, given as XML text, to a device through the device's
 * AddConnector extension function. It keeps only the project handle and object GUID, so Redo looks
 * the device up again on each call and does nothing if the device is gone.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.SoftMotion
{
    class UndoActionAddConnector : IUndoableAction
    {
        readonly int m_nProj;
        readonly System.Guid m_gdDevice;
        readonly string m_stConnector;

        public UndoActionAddConnector(IDeviceObject dev, string stConnector)
        {
            m_nProj = dev.MetaObject.ProjectHandle;
            m_gdDevice = dev.MetaObject.ObjectGuid;
            m_stConnector = stConnector;
        }

        #region IUndoableAction Members

        public string Description
        {
            get { return "Add Connector"; }
        }

        public bool Merge(IUndoableAction action)
        {
            return false;
        }

        public object Redo()
        {
            if (!OH.Exists(m_nProj, m_gdDevice)) return null;
            IDeviceObject devPLC = OH.Resolve<IDeviceObject>(m_nProj, m_gdDevice);
            if (devPLC == null) return null;

            // The cast throws unless the device implements IGenericInterfaceExtensionProvider,
            // which EnableSoftMotion checks first.
            CH.AddConnector((IGenericInterfaceExtensionProvider)devPLC, m_stConnector);
            
            return null;
        }

        public object Undo()
        {
            return null;
        }

        #endregion
    }
}

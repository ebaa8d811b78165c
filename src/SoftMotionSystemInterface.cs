using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.SoftMotion
{
    [TypeGuid("{458FDE99-6A0B-4483-BE0D-9B6466BB9898}")]
    [SystemInterface("PELTELOR.ElreVia.SoftMotion.SoftMotionSystemInterface")]
    public class SoftMotionSystemInterface : ISystemInstanceRequiresInitialization
    {
        private DeviceUpdate m_upd;

        public void OnAllSystemInstancesAvailable()
        {
            // Kept in a field so it stays referenced as long as this instance lives.
            m_upd = new DeviceUpdate();

            // The subscription is made only when the command manager implements ICommandManager3.
            // Otherwise new projects do not get the newest version set.
            ICommandManager3 cmdMgr = APEnvironment.Engine.CommandManager as ICommandManager3;
            if (cmdMgr != null)
                cmdMgr.CommandExecuted += new EventHandler<CommandExecutedEventArgs>(OnCommandExecuted);
        }

        private static readonly Guid CMD_NEW_PROJECT = new Guid("{142063FF-039A-46ff-AFD8-16C0C4AFAACD}");

        /// <summary>
        /// Updates Soft Motion version, when a new project is created.
        /// </summary>
        private void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            // Cancelled new-project commands are ignored.
            if (e.CommandGuid == CMD_NEW_PROJECT && !e.ExcecutionCancelled)
            {
                IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
                // When every root device has Soft Motion disabled, the version stays unset. A
                // project with no root devices also counts as all disabled.
                if (proj != null && !IsSoftMotionDisabledOnAllPLCs(proj.Handle))
                {
                    APEnvironment.SoftMotionProfileMgr.SetNewestVersion(); // InitDefaults

                    if (proj.Dirty) // necessary because saveconfiguration of plc (not saved in memory)
                        proj.Save(); // modifications required after new project since version 3.5.3.10 (SetArchive(empty))
                }
            }
        }

        /// <summary>
        /// Gets whether SoftMotion is disabled on all Control V3Plcs.
        /// </summary>
        private static bool IsSoftMotionDisabledOnAllPLCs(int nProj)
        {
            // Only root device objects are checked. The loop returns true for an empty sequence.
            foreach (IMetaObjectStub mos in OH.EnumRoots<IDeviceObject5>(nProj))
                if (!SoftMotionPLCSettings.IsSoftMotionDisabledS(OH.Resolve<IDeviceObject5>(mos)))
                    return false;
            return true;
        }
    }
}

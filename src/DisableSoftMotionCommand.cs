/*
 * Provides the device command that turns SoftMotion off for a controller, as a menu entry or as
 * the batch command "softmotion disable". CreateBatchArguments turns the selection into the
 * one-element argument list that ExecuteBatch expects. ExecuteBatch resolves that name in the
 * primary project and passes the device to CH.DisableSoftMotion. Each failure is reported through
 * the message service.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.SoftMotion
{
    [TypeGuid("{B742D820-248B-408F-B239-D79997D5309D}")]
    [AssociatedOnlineHelpTopic("elrevia_softmotion.chm::/_sm_cmd_disable_softmotion.htm")]
    public class DisableSoftMotionCommand : IStandardCommand
    {
        public Guid Category
        {
            get { return CH.GUID_DEVICECMDCATEGORY; }
        }

        public string Name
        {
            get { return Strings.Cmd_DisableSoftMotion_Name; }
        }

        public string Description
        {
            get { return Strings.Cmd_DisableSoftMotion_Desc; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public bool Enabled
        {
            get { return true; }
        }

        public string[] BatchCommand
        {
            get { return new string[] { "softmotion", "disable" }; }
        }

        public void AddedToUI()
        {
        }

        public string[] CreateBatchArguments()
        {
            IDeviceObject devPLC = CH.GetRootOfSelectedObject();
            // With no selection, or a root that is not a device, this empty array fails the length
            // check in ExecuteBatch and produces the invalid-arguments error.
            if (devPLC == null) return new string[0];
            return new string[1] { devPLC.MetaObject.Name };
        }

        public void ExecuteBatch(string[] arguments)
        {
            IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
            if (arguments.Length != 1 || proj == null)
            {
                APEnvironment.MessageService.Error(Strings.Err_DisableSM_InvalidArgs, "Err_DisableSM_InvalidArgs");
                return;
            }
            string stDevice = arguments[0];
            IDeviceObject devPLC = CH.FindRootDeviceByName(proj.Handle, stDevice);
            // DisableSoftMotion returns false when the controller has no axis pool device child,
            // so a device that was never enabled ends in the Failed message.
            if (devPLC == null || !CH.DisableSoftMotion(devPLC))
                APEnvironment.MessageService.Error(Strings.Err_DisableSM_Failed, "Err_DisableSM_Failed");
        }


        public bool IsVisible(bool bContextMenu)
        {
            // Context menus are limited to the device tree, where the selected node itself must be
            // a device. The other path climbs from the selection to its root device.
            if (bContextMenu && !CH.IsDeviceTreeActiveView()) return false;
            IDeviceObject devPLC;
            if (bContextMenu) devPLC = CH.GetSelectedDevice(); else devPLC = CH.GetRootOfSelectedObject();
            if (devPLC == null) return false;
            return SoftMotionPLCSettings.GetStatus((IDeviceObject5)devPLC) == ESoftMotionPLCStatus.Enabled;
        }

        public void RemovedFromUI()
        {
        }
    }
}

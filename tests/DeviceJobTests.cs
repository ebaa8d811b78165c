/*
 * Checks how Soft Motion is turned on and off for PLC devices through the test host's text
 * commands, reading results back from the tree, menu, context and libraries output. Enabling must
 * add an implicit connector, an axis pool and libraries, and disabling and undo must reverse that.
 * A device's type, a target setting, a disable hook or an existing axis pool decide its status.
 * Further tests cover the version a new project takes, device updates that keep an enabled PLC
 * enabled with its axes, connector id choice and the library swap on a version change.
 */
using System;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.StandIn;
using Xunit;

namespace PELTELOR.ElreVia.SoftMotion.Tests
{
    /// <summary>A disable hook as another plug-in hands it in: "Off..." devices are disabled, "Bad..." ones make it throw.</summary>
    [TypeGuid("{0B7C9C1E-52C3-4E0B-9A55-7D3C2B0F4E11}")]
    public class TestDisableHook : ISoftMotionDisableHook
    {
        public bool IsSoftMotionDisabled(IDeviceObject5 dev)
        {
            // A throwing hook leaves its device reported as not enabled.
            if (dev.MetaObject.Name.StartsWith("Bad"))
                throw new InvalidOperationException();
            return dev.MetaObject.Name.StartsWith("Off");
        }
    }

    public class DeviceJobTests
    {
        /// <summary>
        /// The axis pool line as the tree prints it, two spaces below its PLC. Counting its matches
        /// counts the PLCs that got a pool.
        /// </summary>
        const string AXIS_POOL = "device SoftMotion General Axis Pool 1249 \"0000 0001\" 4.9.0.0";
        /// <summary>
        /// The two axes as the tree prints them, four spaces in, one level below an axis pool or a
        /// pool connector.
        /// </summary>
        const string AXES = "    device AxA 1320 \"0000 0020\" 1.0\n    device AxB 1320 \"0000 0021\" 1.0\n";

        /// <summary>
        /// Adds the same two axes as AXES below the given path, so their printed form can be
        /// matched after an update.
        /// </summary>
        static string[] AddAxes(string stPath) => new[] { $"add device AxA 1320 \"0000 0020\" 1.0 under \"{stPath}\"", $"add device AxB 1320 \"0000 0021\" 1.0 under \"{stPath}\"" };

        [Fact]
        public void NewProjectSetsTheNewestVersionAndLoadsTopLevelLibrariesIntoMotionApplications()
        {
            var h = new TestHost();

            // The tree prints type 0x1006 as 4102. Versions print newest first, and the new
            // project takes the newest, 4.2.
            string output = h.Run("new MC 0x1006 \"0000 0001\" 1.0", "versions");

            Assert.StartsWith("new project 1\nclean all --force\navailable: 4.2.0.0 4.0.0.0\ncurrent: 4.2.0.0\n", output);
            // These are the libraries of the 4.2 profile.
            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("MC/Application"));
        }

        [Fact]
        public void EmptyNewProjectLeavesTheVersionUnsetUntilAFirstRootDeviceIsAdded()
        {
            var h = new TestHost();

            // A project made without a device has no version; adding the first root device sets
            // the newest.
            Assert.Contains("current: <none>\n", h.Run("new", "versions"));
            Assert.Contains("current: 4.2.0.0\n", h.Run("add device PLC 4096 \"0000 0001\" 1.0", "versions"));
        }

        [Fact]
        public void EnableAddsImplicitConnectorAxisPoolAndLibrariesByBatchAndByClick()
        {
            var h = new TestHost();
            // A has a child connector of type 1400 and a second application App2. B is a second
            // root PLC, and Io is a device below A.
            h.Run("new A 4096 \"0000 0001\" 1.0 child=1400", "add application App2 under A", "add device B 4096 \"0000 0002\" 1.0",
                "add device Io 7002 \"0000 0009\" 1.0 under A");

            // For an application or a device below A, the main menu offers the command but the
            // context menu does not. On A itself, the context menu offers it too.
            Assert.Equal("Enable Soft Motion\n", h.Run("select A/Application", "menu"));
            Assert.Equal("", h.Run("context"));
            Assert.Equal("Enable Soft Motion\n", h.Run("select A/Io", "menu"));
            Assert.Equal("", h.Run("context"));
            Assert.Equal("Enable Soft Motion\n", h.Run("select A", "context"));
            // A is enabled by batch command; B is enabled by clicking the menu entry while B is
            // selected.
            h.Run("softmotion enable A", "select B", "click Enable Soft Motion");

            string tree = h.Run("tree");
            // A keeps its connector 0, so the implicit parent connector takes id 1. B has no
            // connectors, so it gets id 0.
            Assert.Contains("device A 4096 \"0000 0001\" 1.0 softmotion: enabled\n  - connector 0 1400  child\n  - connector 1 1278 Common.SoftMotion.GeneralImplicit parent\n", tree);
            Assert.Contains("device B 4096 \"0000 0002\" 1.0 softmotion: enabled\n  - connector 0 1278 Common.SoftMotion.GeneralImplicit parent\n  " + AXIS_POOL, tree);
            Assert.Equal(2, Regex.Matches(tree, Regex.Escape(AXIS_POOL)).Count);
            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("A/App2"));
            Assert.Equal("Disable Soft Motion\n", h.Run("menu"));
            Assert.Equal("Disable Soft Motion\n", h.Run("context"));
        }

        [Fact]
        public void EnableAndDisableReportWrongArgumentsAndDevicesTheyCannotChange()
        {
            var h = new TestHost();
            h.Run("new PLC 4096 \"0000 0001\" 1.0");

            // Giving no name, or two names to disable, produces the identification message. A
            // single name that matches no device, or a PLC that is not enabled, produces the
            // shorter could-not message.
            Assert.Equal("error: Automatic enabling of Soft Motion is only supported by devices with special identification (e.g. device ELREVIA Control V3... not found)\n", h.Run("softmotion enable"));
            Assert.Equal("error: Automatic enabling of Soft Motion is only supported by devices with special identification (e.g. device ELREVIA Control V3... not found)\n", h.Run("click Enable Soft Motion"));
            Assert.Equal("error: Could not enable Soft Motion\n", h.Run("softmotion enable Nope"));
            Assert.Equal("error: Automatic disable of Soft Motion is only supported by devices with special identification (e.g. device ELREVIA Control V3... not found)\n", h.Run("softmotion disable PLC PLC"));
            Assert.Equal("error: Could not disable Soft Motion\n", h.Run("softmotion disable PLC"));
        }

        [Fact]
        public void DisableRemovesAxisPoolAndLibrariesAndUndoRevertsEnableAndDisable()
        {
            var h = new TestHost();
            h.Run("new PLC 4096 \"0000 0001\" 1.0", "softmotion enable PLC", "softmotion disable PLC");

            string disabled = h.Run("tree");
            Assert.DoesNotContain(AXIS_POOL, disabled);
            Assert.Contains("softmotion: not enabled", disabled);
            Assert.Equal("", h.Libraries("PLC/Application"));

            // Undo reverses the steps, last first, and prints the name of each step it undoes.
            Assert.Equal("undone: Disabling SoftMotion\n", h.Run("undo"));
            Assert.Contains(AXIS_POOL, h.Run("tree"));
            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("PLC/Application"));

            Assert.Equal("undone: Enabling SoftMotion\n", h.Run("undo"));
            Assert.DoesNotContain(AXIS_POOL, h.Run("tree"));
            Assert.Equal("", h.Libraries("PLC/Application"));
        }

        [Fact]
        public void MotionTypeOrEnabledTargetSettingMakesAMotionPLC()
        {
            var h = new TestHost();
            // Motion gets the motion type. ByTs gets a target setting that turns Soft Motion on,
            // and Plain gets the same setting turned off.
            h.Run("new", "add device Motion 0x1006 \"0000 0001\" 1.0", "add device ByTs 4096 \"0000 0002\" 1.0 softmotion\\enabled=1",
                "add device Plain 4096 \"0000 0003\" 1.0 softmotion\\enabled=0");

            string tree = h.Run("tree");
            Assert.Contains("device Motion 4102 \"0000 0001\" 1.0 softmotion: enabled", tree);
            Assert.Contains("device ByTs 4096 \"0000 0002\" 1.0 softmotion: enabled", tree);
            Assert.Contains("device Plain 4096 \"0000 0003\" 1.0 softmotion: not enabled", tree);
            // A PLC enabled by its target setting offers neither command in either menu.
            Assert.Equal("", h.Run("select ByTs", "menu", "context"));
            Assert.Equal("Enable Soft Motion\n", h.Run("select Plain", "menu"));
        }

        [Fact]
        public void StatusGoesMotionPLCThenDisableHooksThenAxisPool()
        {
            var h = new TestHost();
            // The hook only takes part once the test assembly is registered with the host
            // components.
            h.Host.Components.Register(typeof(TestDisableHook).Assembly);
            h.Run("new OffPLC 4096 \"0000 0001\" 1.0", "add device OffMotion 0x1006 \"0000 0002\" 1.0", "add device BadPLC 4096 \"0000 0003\" 1.0",
                "add device Pool 4096 \"0000 0004\" 1.0", "add device \"SoftMotion General Axis Pool\" 1249 \"0000 0001\" 4.9.0.0 under Pool");

            string tree = h.Run("tree");
            // OffMotion shows that the motion type outweighs the hook. OffPLC shows that the hook
            // outweighs a plain type. Pool shows that an axis pool added by hand enables a plain
            // PLC.
            Assert.Contains("device OffPLC 4096 \"0000 0001\" 1.0 softmotion: disabled", tree);
            Assert.Contains("device OffMotion 4102 \"0000 0002\" 1.0 softmotion: enabled", tree);
            Assert.Contains("device BadPLC 4096 \"0000 0003\" 1.0 softmotion: not enabled", tree);
            Assert.Contains("device Pool 4096 \"0000 0004\" 1.0 softmotion: enabled", tree);
            Assert.Equal("", h.Run("select OffPLC", "menu"));
            Assert.Equal("Disable Soft Motion\n", h.Run("select Pool", "menu"));
        }

        [Fact]
        public void NewProjectWithOnlyDisabledPLCsLeavesTheVersionUnset()
        {
            var h = new TestHost();
            h.Host.Components.Register(typeof(TestDisableHook).Assembly);

            // The only PLC is one the hook disables, so no version is chosen.
            Assert.Contains("current: <none>\n", h.Run("new OffPLC 4096 \"0000 0001\" 1.0", "versions"));
        }

        [Fact]
        public void LibraryManagerAddedToAMotionApplicationGetsTheLibraries()
        {
            var h = new TestHost();
            h.Run("new MC 0x1006 \"0000 0001\" 1.0", "add application App2 under MC", "add device PLC 4096 \"0000 0002\" 1.0", "add application App3 under PLC");
            // An application added later gets no libraries until a library manager is added below
            // it. App3, below a plain PLC, still gets none.
            Assert.Equal("", h.Libraries("MC/App2"));

            h.Run("add library Libs under MC/App2", "add library Libs under PLC/App3");

            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("MC/App2"));
            Assert.Equal("", h.Libraries("PLC/App3"));
        }

        [Fact]
        public void SoftMotionObjectOrDriveOrEncoderAddedBelowAPossiblePLCEnablesIt()
        {
            var h = new TestHost();
            h.Run("new A 4096 \"0000 0001\" 1.0", "add device B 4096 \"0000 0002\" 1.0", "add device C 4096 \"0000 0003\" 1.0", "add device D 4096 \"0000 0004\" 1.0");

            // An axis, a drive child of type 1320 and an encoder child of type 1330 each enable
            // their PLC. An I/O child of type 1400 does not.
            h.Run("add axis Axis under A", "add device Drive 7000 \"0000 0009\" 1.0 under B child=1320",
                "add device Encoder 7001 \"0000 0009\" 1.0 under C child=1330", "add device Io 7002 \"0000 0009\" 1.0 under D child=1400");

            string tree = h.Run("tree");
            Assert.Equal(3, Regex.Matches(tree, Regex.Escape(AXIS_POOL)).Count);
            Assert.Contains("device D 4096 \"0000 0004\" 1.0 softmotion: not enabled", tree);
        }

        [Fact]
        public void EnabledPLCIsEnabledAgainWithItsAxesAndLibrariesAfterAnUpdate()
        {
            var h = new TestHost();
            h.Run("new PLC 4096 \"0000 0001\" 1.0", "softmotion enable PLC");
            h.Run(AddAxes("PLC/SoftMotion General Axis Pool"));

            // The update changes both type and version, yet the PLC must stay enabled with its
            // pool, both axes and its libraries.
            h.Run("update PLC 4097 \"0000 0001\" 1.1");

            string tree = h.Run("tree");
            Assert.Contains("device PLC 4097 \"0000 0001\" 1.1 softmotion: enabled\n  - connector 0 1278 Common.SoftMotion.GeneralImplicit parent\n", tree);
            Assert.Contains(AXIS_POOL + "\n    - connector 0 1279 Common.SoftMotion.General parent\n" + AXES, tree);
            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("PLC/Application"));
        }

        [Fact]
        public void PLCsUpdatedToAMotionTypeGetTheExplicitAxisPoolConnectorWithTheirAxesAndTheLibraries()
        {
            var h = new TestHost();
            h.Run("new PLC 4096 \"0000 0001\" 1.0", "add device E 4096 \"0000 0002\" 1.0", "softmotion enable E");
            h.Run(AddAxes("E/SoftMotion General Axis Pool"));

            // PLC was never enabled, while E was enabled with axes; both become type 4102.
            h.Run("update PLC 0x1006 \"0000 0001\" 1.1", "update E 0x1006 \"0000 0002\" 1.1");

            string tree = h.Run("tree");
            Assert.Contains("device PLC 4102 \"0000 0001\" 1.1 softmotion: enabled\n  - connector 0 1279 Common.SoftMotion.General parent\n", tree);
            // On a motion type the axis pool is an explicit connector object rather than a device,
            // and E's axes move below it.
            Assert.IsType<ExplicitConnector>(h.Find("PLC/SoftMotion General Axis Pool").Object);
            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("PLC/Application"));
            Assert.Contains("device E 4102 \"0000 0002\" 1.1 softmotion: enabled\n  - connector 0 1279 Common.SoftMotion.General parent\n  connector SoftMotion General Axis Pool\n" + AXES, tree);
        }

        [Fact]
        public void MotionPLCUpdatedToAPlainTypeIsEnabledWithItsAxesBelowTheNewAxisPool()
        {
            var h = new TestHost();
            h.Run("new MC 0x1006 \"0000 0001\" 1.0", "update MC 0x1006 \"0000 0001\" 1.1");
            h.Run(AddAxes("MC/SoftMotion General Axis Pool"));

            // Going back to a plain type adds the implicit connector and an axis pool device, then
            // moves the axes below that device.
            h.Run("update MC 4096 \"0000 0001\" 1.2");

            string tree = h.Run("tree");
            Assert.Contains("device MC 4096 \"0000 0001\" 1.2 softmotion: enabled\n  - connector 0 1278 Common.SoftMotion.GeneralImplicit parent\n", tree);
            Assert.Contains(AXIS_POOL + "\n    - connector 0 1279 Common.SoftMotion.General parent\n" + AXES, tree);
            Assert.Equal("SMX_Base SMX_Kinematics", h.Libraries("MC/Application"));
        }

        [Fact]
        public void EnableTakesTheSmallestFreeConnectorId()
        {
            var h = new TestHost();
            h.Run("new PLC 4096 \"0000 0001\" 1.0");
            var plc = (Device)h.Find("PLC").Object;
            // Ids 3, 0 and 1 are taken, added out of order, so the smallest free id is 2.
            foreach (int nId in new[] { 3, 0, 1 })
                plc.ConnectorList.Add(new Connector { ConnectorId = nId, ModuleType = 1400, Interface = "", ConnectorRole = ConnectorRole.Child });

            h.Run("softmotion enable PLC");

            Assert.Contains("  - connector 2 1278 Common.SoftMotion.GeneralImplicit parent\n", h.Run("tree"));
        }

        [Fact]
        public void VersionChangeUnloadsLibrariesOnlyTheOldProfileHasAndLoadsOnlyTheNewOnes()
        {
            var h = new TestHost();
            h.Run("new MC 0x1006 \"0000 0001\" 1.0");

            // Moving from 4.2 to 4.0 unloads SMX_Kinematics and loads SMX_Drive. SMX_Base is in
            // both profiles, so it stays.
            h.ProfileMgr.CurrentVersion = new Version(4, 0, 0, 0);
            Assert.Equal("SMX_Base SMX_Drive", h.Libraries("MC/Application"));

            // There is no profile for 3.0, so the libraries stay as the 4.0 profile left them,
            // while the version still reads back as 3.0.
            h.ProfileMgr.CurrentVersion = new Version(3, 0);
            Assert.Equal("SMX_Base SMX_Drive", h.Libraries("MC/Application"));
            Assert.Equal(new Version(3, 0), h.ProfileMgr.CurrentVersion);
        }
    }
}

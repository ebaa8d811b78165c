using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.StandIn;
using Xunit;

// The host and the plug-in keep static state, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTELOR.ElreVia.SoftMotion.Tests
{
    /// <summary>Starts the stand-in host in this process, on a root folder of the test's own.</summary>
    sealed class TestHost
    {
        private readonly StringWriter m_out = new StringWriter();

        /// <summary>A profile; a placeholder name ending in '*' is inserted at top level.</summary>
        public static string Profile(string stVersion, params string[] placeholders)
        {
            return $"<LibraryProfile Version=\"{stVersion}\">" + string.Concat(placeholders.Select(p =>
                $"<Resolution PlaceholderName=\"{p.TrimEnd('*')}\"{(p.EndsWith("*") ? " InsertToplevel=\"TRUE\"" : "")}>{p.TrimEnd('*')}, {stVersion} (PELTELOR)</Resolution>")) + "</LibraryProfile>";
        }

        public static readonly Dictionary<string, string> SampleProfiles = new Dictionary<string, string>
        {
            ["SoftMotion_4.0.smprofile"] = Profile("4.0.0.0", "SMX_Base*", "SMX_Drive*", "SMX_Math"),
            ["SoftMotion_4.2.smprofile"] = Profile("4.2.0.0", "SMX_Base*", "SMX_Kinematics*", "SMX_Math"),
        };

        public TestHost(IDictionary<string, string> tempProfiles = null, string stInput = "")
        {
            Root = Path.Combine(Path.GetTempPath(), "softmotion-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "Settings"));
            Directory.CreateDirectory(Path.Combine(Root, "temp"));
            File.WriteAllText(Path.Combine(Root, "Settings", "RepositoryLocations.ini"), "[Default]\nSoftMotion Profiles=Profiles\n");
            File.WriteAllText(Path.Combine(Root, "Settings", "Host.ini"), "[SoftMotion Editor]\nDriveModuleTypes=1320\nEncoderModuleTypes=1330\n[Device 1249 \"0000 0001\"]\nParentConnectors=1279 Common.SoftMotion.General\n");
            foreach (var profile in tempProfiles ?? SampleProfiles)
                File.WriteAllText(Path.Combine(Root, "temp", profile.Key), profile.Value);
            Host = new Host(new StringReader(stInput), m_out);
            Host.Start(Root);
        }

        public string Root { get; }
        public string ProfileDir => Path.Combine(Root, "Profiles");
        public Host Host { get; }
        public ISoftMotionProfileMgr2 ProfileMgr => Host.Components.Get<ISoftMotionProfileMgr2>();

        /// <summary>All the host printed.</summary>
        public string Output => m_out.ToString().Replace("\r\n", "\n");

        /// <summary>Runs the command lines and returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            var sb = m_out.GetStringBuilder();
            int nStart = sb.Length;
            foreach (string stLine in lines)
                Host.Execute(stLine);
            return sb.ToString(nStart, sb.Length - nStart).Replace("\r\n", "\n");
        }

        /// <summary>The object at the names from the root down, separated by '/'.</summary>
        public Node Find(string stPath)
        {
            int nProj = Host.Objects.PrimaryProject.Handle;
            return Host.Objects.Find(nProj, Host.Objects.GetAllObjects(nProj, stPath.Split('/')).Single());
        }

        public string Libraries(string stApplication) => string.Join(" ", ((Application)Find(stApplication).Object).Libraries.Keys);
    }
}

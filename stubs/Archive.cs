// Stand-in for the ElreVia IDE: project archives, a zip with an entry "{category type guid}/item id" per item.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PELTELOR.ElreVia.ProjectArchive;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.StandIn
{
    public class ProjectArchiver : IExtractProjectArchiveNotifyHandler
    {
        private readonly Host m_host;

        public ProjectArchiver(Host host)
        {
            m_host = host;
        }

        /// <summary>Lists each category's items, marking those selected by default, and writes these.</summary>
        public void Save(Project proj, string stFile)
        {
            using (var zip = new ZipArchive(File.Create(stFile), ZipArchiveMode.Create))
                foreach (IProjectArchiveCategory3 category in m_host.Components.GetAll<IProjectArchiveCategory3>())
                    foreach (string stId in category.GetArchiveItemIds(proj.Handle).ToList())
                    {
                        bool bSelected = category.IsArchiveItemSelectedByDefault(stId, true);
                        m_host.Out.WriteLine($"[{(bSelected ? "x" : " ")}] {category.Name}: {category.GetArchiveItemDisplayName(stId)}");
                        if (bSelected)
                            using (Stream stream = zip.CreateEntry(CM.TypeGuidOf(category.GetType()).ToString("B") + "/" + stId).Open())
                                category.SaveArchiveItem(proj.Handle, stId, stream);
                    }
        }

        /// <summary>Hands each item back to its category, then tells each category that its items are done.</summary>
        public void Extract(string stFile)
        {
            string stPath = Path.GetFullPath(stFile);
            using (var zip = ZipFile.OpenRead(stPath))
                foreach (IProjectArchiveCategory3 category in m_host.Components.GetAll<IProjectArchiveCategory3>())
                {
                    string stPrefix = CM.TypeGuidOf(category.GetType()).ToString("B") + "/";
                    var ids = new List<string>();
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName.StartsWith(stPrefix, StringComparison.OrdinalIgnoreCase)))
                    {
                        string stId = entry.FullName.Substring(stPrefix.Length);
                        using (Stream stream = entry.Open())
                        {
                            bool bDone = category.ExtractArchiveItem(stPath, null, null, stId, stream, this);
                            m_host.Out.WriteLine($"{(bDone ? "extracted" : "not extracted")} {category.Name}: {stId}");
                        }
                        ids.Add(stId);
                    }
                    category.FinishArchiveItems(stPath, null, null, ids.ToArray());
                }
        }

        /// <summary>Asks on the console; the answer is the next input line.</summary>
        public PromptOverwriteResult PromptOverwrite(string stFileName, string stDetails)
        {
            m_host.Out.WriteLine($"overwrite {stFileName}? [y/n]");
            return m_host.In.ReadLine()?.Trim().ToLowerInvariant() == "y" ? PromptOverwriteResult.Overwrite : PromptOverwriteResult.Cancel;
        }
    }
}

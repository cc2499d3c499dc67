// Stand-in for the Squirrel update framework (not served): reads a RELEASES list from the update folder or
// URL and copies the newer packages' files into an app-<version> folder, with only the members
// TrustNewUpdater calls. It does not restart programs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Squirrel
{
    public class SemanticVersion : IComparable<SemanticVersion>
    {
        public Version Version { get; }
        public SemanticVersion(string text) { Version = new Version(text); }
        public int CompareTo(SemanticVersion other) => Version.CompareTo(other.Version);
    }

    public class ReleaseEntry
    {
        public string Filename { get; set; }
        public SemanticVersion Version { get; set; }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }

    public class UpdateManager : IDisposable
    {
        private readonly string m_Source;

        public UpdateManager(string urlOrPath)
        {
            m_Source = urlOrPath ?? "";
            RootAppDirectory = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        }

        public string RootAppDirectory { get; }

        private string Fetch(string name)
        {
            string location = m_Source.TrimEnd('/', '\\') + "/" + name;
            if (location.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                using (var client = new WebClient()) return client.DownloadString(location);
            }
            return File.ReadAllText(location);
        }

        // RELEASES: one line a package, "<file name> <version>"; the ones newer than this program apply.
        public Task<UpdateInfo> CheckForUpdate()
        {
            var current = typeof(UpdateManager).Assembly.GetName().Version;
            var info = new UpdateInfo();
            foreach (var line in Fetch("RELEASES").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var parts = line.Split(' ');
                var entry = new ReleaseEntry { Filename = parts[0], Version = new SemanticVersion(parts[1]) };
                if (entry.Version.Version > current) info.ReleasesToApply.Add(entry);
            }
            return Task.FromResult(info);
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releases)
        {
            string packages = Path.Combine(RootAppDirectory, "packages");
            Directory.CreateDirectory(packages);
            foreach (var release in releases)
            {
                string target = Path.Combine(packages, release.Filename);
                string location = m_Source.TrimEnd('/', '\\') + "/" + release.Filename;
                if (location.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    using (var client = new WebClient()) client.DownloadFile(location, target);
                else
                    File.Copy(location, target, true);
            }
            return Task.CompletedTask;
        }

        // Each package is a zip; its files go to app-<major.minor.build>.
        public Task ApplyReleases(UpdateInfo updates)
        {
            foreach (var release in updates.ReleasesToApply)
            {
                var v = release.Version.Version;
                string target = Path.Combine(RootAppDirectory, "app-" + v.Major + "." + v.Minor + "." + v.Build);
                if (!Directory.Exists(target))
                    System.IO.Compression.ZipFile.ExtractToDirectory(Path.Combine(RootAppDirectory, "packages", release.Filename), target);
            }
            return Task.CompletedTask;
        }

        public static void RestartApp(string exeToStart)
        {
            System.Diagnostics.Process.Start(exeToStart);
            Environment.Exit(0);
        }

        public void Dispose() { }
    }
}

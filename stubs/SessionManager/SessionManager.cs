// Stand-in for the tool set's session manager, a host program that these machines lack. It knows
// the installation sets from the environment variable TORNETEC_INSTALLATION_SETS, entries
// "GUID=RootDirectory" separated by ';'.
using System;
using System.Collections.Generic;
using torneTec.SessionManagerInterfaces;

namespace torneTec.SessionManagerInterfaces
{
    public interface IInstallationSet
    {
        string GUID { get; }
        string RootDirectory { get; }
    }

    public interface ISessionManager
    {
        void Initialize();
        IList<IInstallationSet> InstallationSets { get; }
    }
}

namespace torneTec.SessionManager
{
    public class InstallationSetServer : ISessionManager
    {
        private class InstallationSet : IInstallationSet
        {
            public string GUID { get; set; }
            public string RootDirectory { get; set; }
        }

        public IList<IInstallationSet> InstallationSets { get; } = new List<IInstallationSet>();

        public void Initialize()
        {
            InstallationSets.Clear();
            string sets = Environment.GetEnvironmentVariable("TORNETEC_INSTALLATION_SETS") ?? "";
            foreach (string entry in sets.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new[] { '=' }, 2);
                InstallationSets.Add(new InstallationSet { GUID = parts[0], RootDirectory = parts.Length > 1 ? parts[1] : "" });
            }
        }
    }
}

// Stand-in for the host program's platform manager and the real-time hardware it reaches. The
// platforms come from a settings file named by PROJECTAPP_PLATFORMS (one platform a line: system
// name, board name, IP address, MAC address); a download copies the file into a folder named
// after the platform beside that settings file, while a lock file there holds the platform. No
// hardware and no network is used.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using TorneTec.ConfigurationDesk.Operations;
using TorneTec.Hbc.Data;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    public static class ProductEnvironment
    {
        /// <summary>
        /// "EnableVECU": PROJECTAPP_ENABLE_VECU is True; "PlatformManagerAccessInstance": the
        /// platform manager read from the settings file.
        /// </summary>
        public static object GetGenericInformation(string key)
        {
            switch (key)
            {
                case "EnableVECU":
                    return String.Compare(Environment.GetEnvironmentVariable("PROJECTAPP_ENABLE_VECU"), "True", true) == 0;
                case "PlatformManagerAccessInstance":
                    return PlatformSynchronizer.OpenPlatformManager(Environment.GetEnvironmentVariable("PROJECTAPP_PLATFORMS"));
            }
            return null;
        }
    }
}

namespace TorneTec.ConfigurationDesk.Operations
{
    /// <summary>
    /// Hands out handles of the platforms; a handle knows the platform's download folder.
    /// </summary>
    public class PlatformSynchronizer : IDisposable
    {
        private readonly string folder;

        private PlatformSynchronizer(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// An access with the relation "Platforms", read from the settings file (none without
        /// one), and the synchronizer as its default instance.
        /// </summary>
        public static Access OpenPlatformManager(string settingsFile)
        {
            Access acc = new Access();
            RelationAccessor platforms = acc.DataAspect.GetRelationAccessor("Platforms");
            if (!String.IsNullOrEmpty(settingsFile))
            {
                foreach (string line in File.ReadAllLines(settingsFile).Where(l => l.Trim() != ""))
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 4)
                    {
                        throw new FormatException("Platform line needs system, board, IP and MAC: " + line);
                    }
                    platforms.Add(new Node(parts[0]).With("SystemName", parts[0]).With("BoardName", parts[1])
                        .With("IPAddress", parts[2]).With("MacAddress", parts[3]));
                }
                acc.DataAspect.Mappers["DefaultInstance"] = new System.Collections.Generic.Dictionary<object, object>
                {
                    { "PlatformSynchronizer", new PlatformSynchronizer(Path.GetDirectoryName(Path.GetFullPath(settingsFile))) },
                };
            }
            return acc;
        }

        public IDisposable Lock(IObjectBase platform)
        {
            return new PlatformHandle(Path.Combine(folder, ((Node)platform).Get("SystemName")));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Holds the platform's lock until it is disposed; a locked platform cannot be locked again.
    /// </summary>
    public class PlatformHandle : IDisposable
    {
        public PlatformHandle(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            // CreateNew throws IOException while the lock file of another handle is there.
            File.Open(LockFile, FileMode.CreateNew).Close();
        }

        public string Folder { get; private set; }

        private string LockFile
        {
            get { return Path.Combine(Folder, "platform.lock"); }
        }

        public void Dispose()
        {
            File.Delete(LockFile);
        }
    }

    public static class AccessPlatformSynchronisation
    {
        public static Functor<IObjectBase, IDisposable> GetPlatformHandleFunctor(IDisposable synchronizer)
        {
            return ((PlatformSynchronizer)synchronizer).Lock;
        }
    }

    public static class PlatformConnection
    {
        /// <summary>
        /// Adds the platform's system with its board to the target's hardware topology.
        /// </summary>
        public static IResult CopyInventory(IObjectBase platform, Access platformAccess, Access targetAccess)
        {
            string system = platformAccess.DataAspect.GetDataAccessor<string>("SystemName").GetValue(platform);
            Node hardware = new Node(system);
            hardware.Children.Add(new Node(platformAccess.DataAspect.GetDataAccessor<string>("BoardName").GetValue(platform)));
            targetAccess.DataAspect.GetRelationAccessor("HardwareSystems").Add(hardware);
            return Result.Ok;
        }
    }

    public static class RealTimeApplication
    {
        public class DownloadProgressEventArgs : EventArgs
        {
            public DownloadProgressEventArgs(int percent)
            {
                Percent = percent;
            }

            public int Percent { get; private set; }
        }

        /// <summary>
        /// The device stand-in: fails for a missing file, else copies it to the platform.
        /// </summary>
        public static IResult Download(IDisposable platformHandle, string applicationFile,
            Action<DownloadProgressEventArgs> progressChanged, out ulong downloadTime)
        {
            Stopwatch watch = Stopwatch.StartNew();
            downloadTime = 0;
            if (!File.Exists(applicationFile))
            {
                return Result.Error;
            }
            string folder = ((PlatformHandle)platformHandle).Folder;
            progressChanged(new DownloadProgressEventArgs(0));
            Directory.CreateDirectory(folder);
            File.Copy(applicationFile, Path.Combine(folder, Path.GetFileName(applicationFile)), true);
            progressChanged(new DownloadProgressEventArgs(100));
            downloadTime = (ulong)watch.ElapsedMilliseconds;
            return Result.Ok;
        }
    }
}

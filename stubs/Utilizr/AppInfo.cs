// Stand-in of Utilizr's AppInfo: where the program and its data live.
// The data folder is under the user's home unless UTILIZR_DATA_DIR points elsewhere (tests and tries).
using System;
using System.IO;

namespace Utilizr.Info
{
    public static class AppInfo
    {
        static string _appName;

        public static string AppName
        {
            get { return _appName ?? AppDomain.CurrentDomain.FriendlyName; }
            set { _appName = value; }
        }

        public static string AppDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string DataDirectory
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("UTILIZR_DATA_DIR")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support");
                return Created(Path.Combine(root, AppName));
            }
        }

        public static string LogDirectory
        {
            get { return Created(Path.Combine(DataDirectory, "logs")); }
        }

        public static string UpdatesDirectory
        {
            get { return Created(Path.Combine(DataDirectory, "updates")); }
        }

        static string Created(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

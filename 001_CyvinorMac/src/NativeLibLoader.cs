/*
 * Loads libVPNNative.dylib from the Resources folder, then any extra libraries given, using dlopen
 * with no flags. It stops with DllNotFoundException at the first library that fails to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Utilizr.FileSystem;

namespace Engine.Mac
{
    public static class NativeLibLoader
    {
        public static void LoadLibs(params string[] additionalLibNames)
        {
            var libNames = new List<string>();
            var resourceDir = GetResourceDir();
            libNames.Add(Path.Combine(resourceDir, "libVPNNative.dylib"));
            libNames.AddRange(additionalLibNames);
            foreach (var lib in libNames)
            {
                var loaded = ObjCRuntime.Dlfcn.dlopen(lib, 0);
                if (loaded == IntPtr.Zero)
                    throw new DllNotFoundException(String.Format(@"Whoaa, could not load dylib ""{0}""", lib));
            }
        }

        public static string GetCurrentExecutingDirectory()
        {
            // CodeBase is a URI, so it is parsed and its LocalPath is used to get a file-system
            // directory.
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new Uri(codeBase);
            var localPath = uri.LocalPath;
            return Path.GetDirectoryName(localPath);
        }

        public static string GetResourceDir()
        {
            // A relative path that dlopen resolves against the current working directory.
            return "../Resources";
        }
    }
}

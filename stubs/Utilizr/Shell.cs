// Stand-in of Utilizr's Shell and FileSystem helpers.
using System.Diagnostics;
using System.IO;

namespace Utilizr
{
    public class ShellResult
    {
        public string Output { get; set; }
        public string ErrorOutput { get; set; }
        public int ExitCode { get; set; }
    }

    public static class Shell
    {
        /// <summary>Runs cmd with its arguments joined into one argument line, as the callers quote them.</summary>
        public static ShellResult Exec(string cmd, params string[] args)
        {
            var info = new ProcessStartInfo(cmd, string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new ShellResult { Output = output, ErrorOutput = error.Result, ExitCode = process.ExitCode };
            }
        }
    }
}

namespace Utilizr.FileSystem
{
    public static class FileSystem
    {
        public static void CopyDirectoryContents(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (var dir in Directory.GetDirectories(from))
                CopyDirectoryContents(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}

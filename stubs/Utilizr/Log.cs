// Stand-in of Utilizr's logging: lines appended to the file given to BasicConfigure.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Utilizr.Logging
{
    public enum LoggingLevel
    {
        Info,
        Warning,
        Error,
    }

    public static class Log
    {
        static readonly string[] Fields = { "Asctime", "Category", "LevelName", "Message", "InterestingObjects" };
        static readonly object FileLock = new object();
        static string _path;
        static string _format = "{0} : {1} : {2} : {3} : {4}";

        /// <summary>format names the fields Asctime, Category, LevelName, Message and InterestingObjects.</summary>
        public static void BasicConfigure(string path, string format)
        {
            _path = path;
            _format = Regex.Replace(format, @"\{(\w+)", m => "{" + Array.IndexOf(Fields, m.Groups[1].Value));
        }

        public static void Info(string message)
        {
            Write(LoggingLevel.Info, string.Empty, message, null);
        }

        public static void Info(string category, string message, params object[] args)
        {
            Write(LoggingLevel.Info, category, Format(message, args), null);
        }

        public static void Warning(string category, string message, params object[] args)
        {
            Write(LoggingLevel.Warning, category, Format(message, args), null);
        }

        public static void Error(string category, string message, params object[] args)
        {
            Write(LoggingLevel.Error, category, Format(message, args), null);
        }

        public static void Exception(Exception ex, string message = null)
        {
            Exception(string.Empty, ex, message);
        }

        public static void Exception(string category, Exception ex, string message = null)
        {
            Write(LoggingLevel.Error, category, message ?? ex.Message, new object[] { ex.ToString() });
        }

        public static void Objects(LoggingLevel level, string category, object[] objects, string message)
        {
            Write(level, category, message, objects);
        }

        static string Format(string message, object[] args)
        {
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }

        static void Write(LoggingLevel level, string category, string message, object[] objects)
        {
            if (_path == null)
                return;
            var interesting = objects == null ? string.Empty : JsonConvert.SerializeObject(objects);
            var line = string.Format(_format, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"), category, level, message, interesting);
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.AppendAllText(_path, line + Environment.NewLine);
            }
        }
    }
}

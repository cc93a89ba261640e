// Stand-in of Utilizr's Loadable<T>: a settings object kept as a JSON file at getLoadPath().
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Utilizr.Info;

namespace Utilizr
{
    public abstract class Loadable<T> where T : Loadable<T>, new()
    {
        static T _instance;
        static readonly object InstanceLock = new object();
        static readonly object FileLock = new object();

        public event EventHandler Saved;

        public static T Instance
        {
            get
            {
                lock (InstanceLock)
                    return _instance ?? (_instance = Load());
            }
        }

        static T Load()
        {
            var loaded = new T();
            var path = loaded.getLoadPath();
            if (File.Exists(path))
            {
                var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
                JsonConvert.PopulateObject(loaded.CustomDesializeStep(File.ReadAllText(path)), loaded, settings);
            }
            return loaded;
        }

        public static void SaveInstance()
        {
            Instance.Save();
        }

        public static void SaveInstanceAsync(Action callback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                SaveInstance();
                callback?.Invoke();
            });
        }

        public void Save()
        {
            Save(null);
        }

        /// <summary>Saves to the given path, or to getLoadPath() when it is empty; the file is replaced whole.</summary>
        public void Save(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = getLoadPath();
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var written = path + ".saving";
                File.WriteAllText(written, CustomSerializeStep(JsonConvert.SerializeObject(this, Formatting.Indented)));
                if (File.Exists(path))
                    File.Replace(written, path, null);
                else
                    File.Move(written, path);
            }
            Saved?.Invoke(this, EventArgs.Empty);
        }

        protected virtual string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, typeof(T).Name + ".json");
        }

        protected virtual string CustomSerializeStep(string source)
        {
            return source;
        }

        protected virtual string CustomDesializeStep(string source)
        {
            return source;
        }
    }
}

// Stand-in for FirebaseDatabase.net (package not served): the realtime database is a local folder
// that plays the server, named by the environment variable MUSICAPP_FIREBASE_ROOT (default:
// "Firebase stand-in" under the local application data folder). A child node is a sub-folder and
// each of its children a <key>.json file; another device changes a node by writing that file.
// AsObservable emits every existing child on subscribe, then each child written afterwards.
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Firebase.Database.Query;
using Newtonsoft.Json;

namespace Firebase.Database
{
    public class FirebaseEvent<T>
    {
        public FirebaseEvent(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }

    public class FirebaseClient : IDisposable
    {
        private readonly string _Root;
        internal event Action Disposed;

        public FirebaseClient(string baseUrl)
        {
            string root = Environment.GetEnvironmentVariable("MUSICAPP_FIREBASE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Firebase stand-in");
            }
            _Root = Path.Combine(root, new Uri(baseUrl).Host);
        }

        public ChildQuery Child(string resourceName)
        {
            return new ChildQuery(this, Path.Combine(_Root, resourceName));
        }

        internal void OnDisposed(Action action)
        {
            Disposed += action;
        }

        public void Dispose()
        {
            Disposed?.Invoke();
        }
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        private readonly FirebaseClient _Client;
        private readonly string _Folder;

        internal ChildQuery(FirebaseClient client, string folder)
        {
            _Client = client;
            _Folder = folder;
        }

        public IObservable<FirebaseEvent<T>> AsObservable<T>()
        {
            return Observable.Create<FirebaseEvent<T>>(observer =>
            {
                Directory.CreateDirectory(_Folder);
                var changes = new Subject<string>();
                var watcher = new FileSystemWatcher(_Folder, "*.json") { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName };
                watcher.Changed += (s, e) => changes.OnNext(e.FullPath);
                watcher.Created += (s, e) => changes.OnNext(e.FullPath);
                watcher.Renamed += (s, e) => changes.OnNext(e.FullPath);
                var subscription = Directory.GetFiles(_Folder, "*.json").ToObservable()
                    .Concat(changes)
                    .Select(path => Read<T>(path))
                    .Where(e => e != null)
                    .Subscribe(observer);
                watcher.EnableRaisingEvents = true;
                Action stop = () => { watcher.Dispose(); changes.OnCompleted(); };
                _Client.OnDisposed(stop);
                return () => { subscription.Dispose(); watcher.Dispose(); };
            });
        }

        private static FirebaseEvent<T> Read<T>(string path)
        {
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    return new FirebaseEvent<T>(Path.GetFileNameWithoutExtension(path), JsonConvert.DeserializeObject<T>(File.ReadAllText(path)));
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(50);
                }
                catch (JsonException)
                {
                    return null;
                }
            }
            return null;
        }
    }
}

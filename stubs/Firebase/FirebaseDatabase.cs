// Stand-in replacement for the Firebase Realtime Database client: keeps each database as one JSON tree
// in a folder (<FIREBASE_DATA_DIR>/<host>.json); no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase
{
    /// <summary>Settings and helpers shared by the database and storage stand-ins.</summary>
    internal static class LocalFirebase
    {
        internal static readonly object Gate = new object();

        internal static string DataDir()
        {
            var dir = Environment.GetEnvironmentVariable("FIREBASE_DATA_DIR");
            return string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "firebase") : dir;
        }

        /// <summary>Pretends to go over the network: wait FIREBASE_LATENCY_MS (default 5) milliseconds.</summary>
        internal static async Task Latency()
        {
            int ms = int.TryParse(Environment.GetEnvironmentVariable("FIREBASE_LATENCY_MS"), out var v) ? v : 5;
            System.Threading.Interlocked.Increment(ref InFlight);
            try
            {
                if (ms > 0) await Task.Delay(ms); else await Task.Yield();
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref InFlight);
            }
        }

        /// <summary>Calls waiting on the pretend network, so the device can tell when the app is idle.</summary>
        internal static int InFlight;

        internal static string[] Split(string path) => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
    }
}

namespace Firebase.Database
{
    public class FirebaseObject<T>(string key, T obj)
    {
        public string Key { get; } = key;
        public T Object { get; } = obj;
    }

    /// <summary>
    /// Only the host of baseUrl is used here, as a file name. No request leaves the machine, and no
    /// security rules or authentication are checked, unlike the Firebase server.
    /// </summary>
    public class FirebaseClient(string baseUrl)
    {
        internal string DbName { get; } = Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri) ? uri.Host : (baseUrl ?? "").Trim('/');
        public ChildQuery Child(string path) => new ChildQuery(this, LocalFirebase.Split(path));
    }

    /// <summary>The JSON tree file and Firebase's storage/read rules.</summary>
    internal static class Tree
    {
        const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        static long lastPushMs;
        static readonly int[] lastRandom = new int[12];

        static string FileOf(string db) => Path.Combine(LocalFirebase.DataDir(), db + ".json");

        static JToken Load(string db)
        {
            var file = FileOf(db);   // strings that look like dates are kept as strings
            return File.Exists(file) ? Clean(JsonConvert.DeserializeObject<JToken>(File.ReadAllText(file),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })) : null;
        }

        static void Save(string db, JToken root)
        {
            Directory.CreateDirectory(LocalFirebase.DataDir());
            var file = FileOf(db);
            File.WriteAllText(file + ".tmp", root?.ToString(Formatting.Indented) ?? "{}");
            File.Move(file + ".tmp", file, true);
        }

        internal static async Task<JToken> Read(string db, string[] path)
        {
            await LocalFirebase.Latency();
            lock (LocalFirebase.Gate)
            {
                JToken node = Load(db);
                foreach (var key in path) node = (node as JObject)?[key];
                return ApplyArrayRule(node);
            }
        }

        internal static async Task Write(string db, Func<JToken, JToken> change)
        {
            await LocalFirebase.Latency();
            lock (LocalFirebase.Gate) Save(db, Clean(change(Load(db))));
        }

        internal static JToken ToToken<T>(T data) => data == null ? null : JToken.FromObject(data);

        /// <summary>Returns root with the node at path replaced by value (removed when value is null).</summary>
        internal static JToken SetAt(JToken root, string[] path, JToken value)
        {
            if (path.Length == 0) return value;
            var top = root as JObject ?? new JObject();
            var node = top;
            foreach (var key in path.Take(path.Length - 1))
            {
                if (node[key] is not JObject next) { next = new JObject(); node[key] = next; }
                node = next;
            }
            if (value == null) node.Remove(path[^1]); else node[path[^1]] = value;
            return top;
        }

        /// <summary>Firebase never stores nulls, empty objects or arrays (arrays become index-keyed objects).</summary>
        static JToken Clean(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined) return null;
            if (t is JArray array) t = new JObject(array.Select((v, i) => new JProperty(i.ToString(), v)));
            if (t is not JObject obj) return t;
            var result = new JObject();
            foreach (var p in obj.Properties())
                if (Clean(p.Value) is JToken v) result[p.Name] = v;
            return result.HasValues ? result : null;
        }

        internal static int Index(string key) =>
            key == "0" ? 0 : key.Length <= 9 && key[0] >= '1' && key[0] <= '9' && key.All(char.IsAsciiDigit) ? int.Parse(key) : -1;

        /// <summary>Objects keyed by canonical indices with more than half of 0..max present read as arrays.</summary>
        static JToken ApplyArrayRule(JToken t)
        {
            if (t is not JObject obj) return t;   // the tree is loaded fresh for each read, so no copy needed
            var props = obj.Properties().Select(p => (p.Name, Value: ApplyArrayRule(p.Value))).ToList();
            var indices = props.Select(p => Index(p.Name)).ToList();
            if (indices.Count > 0 && indices.All(i => i >= 0) && indices.Count * 2 > indices.Max() + 1)
            {
                var array = new JArray(Enumerable.Range(0, indices.Max() + 1).Select(_ => JValue.CreateNull()));
                for (int i = 0; i < props.Count; i++) array[indices[i]] = props[i].Value;
                return array;
            }
            return new JObject(props.Select(p => new JProperty(p.Name, p.Value)));
        }

        internal static T Convert<T>(JToken t) =>
            t == null || t.Type == JTokenType.Null ? JsonConvert.DeserializeObject<T>("null") : t.ToObject<T>();

        /// <summary>Firebase key order: integer keys numerically first, then the rest as strings.</summary>
        internal static IEnumerable<JProperty> InKeyOrder(JObject obj) =>
            obj.Properties().OrderBy(p => Index(p.Name) < 0).ThenBy(p => Index(p.Name)).ThenBy(p => p.Name, StringComparer.Ordinal);

        /// <summary>20-char push key: 8 chars of time in ms, 12 random chars; increasing within one process.</summary>
        internal static string PushKey()
        {
            lock (LocalFirebase.Gate)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (now <= lastPushMs)
                {
                    now = lastPushMs;
                    int i = lastRandom.Length - 1;
                    while (i >= 0 && lastRandom[i] == 63) lastRandom[i--] = 0;
                    if (i >= 0) lastRandom[i]++;
                }
                else
                {
                    lastPushMs = now;
                    for (int i = 0; i < lastRandom.Length; i++) lastRandom[i] = Random.Shared.Next(64);
                }
                var key = new char[20];
                for (int i = 7; i >= 0; i--, now /= 64) key[i] = PushChars[(int)(now % 64)];
                for (int i = 0; i < 12; i++) key[8 + i] = PushChars[lastRandom[i]];
                return new string(key);
            }
        }
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        readonly FirebaseClient client;
        readonly string[] path;

        internal ChildQuery(FirebaseClient client, string[] path) { this.client = client; this.path = path; }

        /// <summary>
        /// Keys are not checked here: a name with '.', '#', '$', '[' or ']' is stored, whereas the
        /// Firebase server rejects it.
        /// </summary>
        public ChildQuery Child(string path) => new ChildQuery(client, [.. this.path, .. LocalFirebase.Split(path)]);

        public Task PutAsync<T>(T data)
        {
            var value = Tree.ToToken(data);
            return Tree.Write(client.DbName, root => Tree.SetAt(root, path, value));
        }

        public async Task<FirebaseObject<T>> PostAsync<T>(T data)
        {
            var key = Tree.PushKey();
            await Child(key).PutAsync(data);
            return new FirebaseObject<T>(key, data);
        }

        public Task PatchAsync<T>(T data)
        {
            if (Tree.ToToken(data) is not JObject fields)
                throw new ArgumentException("PatchAsync data must serialize to a JSON object.", nameof(data));
            return Tree.Write(client.DbName, root =>
            {
                foreach (var p in fields.Properties())
                    root = Tree.SetAt(root, [.. path, .. LocalFirebase.Split(p.Name)], p.Value);
                return root;
            });
        }

        public Task DeleteAsync() => Tree.Write(client.DbName, root => Tree.SetAt(root, path, null));

        public async Task<T> OnceSingleAsync<T>() => Tree.Convert<T>(await Tree.Read(client.DbName, path));

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            var node = await Tree.Read(client.DbName, path);
            var items = node switch
            {
                JObject obj => Tree.InKeyOrder(obj).Select(p => new FirebaseObject<T>(p.Name, Tree.Convert<T>(p.Value))),
                JArray array => array.Select((v, i) => (v, i)).Where(x => x.v.Type != JTokenType.Null)
                    .Select(x => new FirebaseObject<T>(x.i.ToString(), Tree.Convert<T>(x.v))),
                _ => Enumerable.Empty<FirebaseObject<T>>(),
            };
            return items.ToList();
        }
    }
}

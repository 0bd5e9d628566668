// Stand-in replacement for the Firebase Storage client and server: keeps each bucket's files in a
// folder (<FIREBASE_DATA_DIR>/<bucket>/<name>) and serves them over http on this machine
// (localhost, a free port), where the download URLs point.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public class FirebaseStorage(string bucket)
    {
        readonly string bucket = (bucket ?? "").Replace("gs://", "").Trim('/');

        public FirebaseStorageReference Child(string name) => new FirebaseStorageReference(bucket, name);
    }

    public class FirebaseStorageReference
    {
        readonly string bucket, name;

        internal FirebaseStorageReference(string bucket, string name) { this.bucket = bucket; this.name = name; }

        string FilePath() => Path.GetFullPath(Path.Combine([LocalFirebase.DataDir(), bucket, .. LocalFirebase.Split(name)]));

        /// <summary>
        /// Download URLs here point at the local server and carry no access token, unlike Firebase
        /// Storage's URLs, which point at Google's servers.
        /// </summary>
        string Url() => Server.Value + string.Join("/", new[] { bucket }.Concat(LocalFirebase.Split(name)).Select(Uri.EscapeDataString));

        static readonly Lazy<string> Server = new Lazy<string>(() =>
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true) Serve(await listener.GetContextAsync());
            });
            return $"http://localhost:{port}/";
        });

        /// <summary>Answers a GET with the stored file's bytes, or 404.</summary>
        static void Serve(HttpListenerContext c)
        {
            var file = Path.Combine([LocalFirebase.DataDir(), .. LocalFirebase.Split(c.Request.Url.AbsolutePath).Select(Uri.UnescapeDataString)]);
            if (File.Exists(file)) c.Response.OutputStream.Write(File.ReadAllBytes(file));
            else c.Response.StatusCode = 404;
            c.Response.Close();
        }

        public async Task<string> PutAsync(Stream stream)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            await LocalFirebase.Latency();
            var file = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            await File.WriteAllBytesAsync(file, buffer.ToArray());
            return Url();
        }

        public async Task<string> GetDownloadUrlAsync()
        {
            await LocalFirebase.Latency();
            var file = FilePath();
            if (!File.Exists(file))
                throw new FileNotFoundException($"Storage object '{name}' does not exist in bucket '{bucket}'.", file);
            return Url();
        }

        public async Task DeleteAsync()
        {
            await LocalFirebase.Latency();
            var file = FilePath();
            if (File.Exists(file)) File.Delete(file);
        }
    }
}

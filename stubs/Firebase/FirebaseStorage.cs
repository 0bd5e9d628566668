// Stand-in replacement for the Firebase Storage client: keeps each bucket's files in a folder
// (<FIREBASE_DATA_DIR>/<bucket>/<name>); download URLs are file:// URIs; no network.
using System;
using System.IO;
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

        static string UrlOf(string file) => new Uri(file).AbsoluteUri;

        public async Task<string> PutAsync(Stream stream)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            await LocalFirebase.Latency();
            var file = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            await File.WriteAllBytesAsync(file, buffer.ToArray());
            return UrlOf(file);
        }

        public async Task<string> GetDownloadUrlAsync()
        {
            await LocalFirebase.Latency();
            var file = FilePath();
            if (!File.Exists(file))
                throw new FileNotFoundException($"Storage object '{name}' does not exist in bucket '{bucket}'.", file);
            return UrlOf(file);
        }

        public async Task DeleteAsync()
        {
            await LocalFirebase.Latency();
            var file = FilePath();
            if (File.Exists(file)) File.Delete(file);
        }
    }
}

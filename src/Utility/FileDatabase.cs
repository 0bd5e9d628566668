/*
 * Stores files in Firebase Storage by name and keeps lists of those names as entries under paths
 * in a Firebase realtime database. UploadFile and AddFile do the same upload, and AddFileLink
 * records the name under a path. GetFileList reads the entries back, while GetFileUrl and GetFile
 * turn a name into a download URL or a stream. Deleting a file and deleting its entry are separate
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.Storage;

namespace SpeedCam.Utility
{
    public class FileDatabase
    {
        FirebaseClient db = new FirebaseClient("https://camdata.example");
        FirebaseStorage storage = new FirebaseStorage("camdata-files.example");
        public async Task<List<FirebaseObject<string>>> GetFileList(string path)
        {
            // Each result carries the entry's generated key and the stored name; DeleteFileLink
            // needs that key.
            var ts = await db.Child(path).OnceAsync<string>();
            return ts.ToList();
        }
        public async Task<string> UploadFile(string fname, System.IO.Stream stream)
        {
            return await storage.Child(fname).PutAsync(stream);
        }
        public async Task<string> AddFile(string fname, System.IO.Stream stream)
        {
            return await storage.Child(fname).PutAsync(stream);
        }
        public async Task<FirebaseObject<string>> AddFileLink(string path, string fname)
        {
            return await db.Child(path).PostAsync(fname);
        }
        public async Task<System.IO.Stream> GetFile(string fname)
        {
            var url = await storage.Child(fname).GetDownloadUrlAsync();
            var client = new System.Net.Http.HttpClient();
            // A new HttpClient is created on each call to stream the file from its download URL.
            return await client.GetStreamAsync(url);
        }
        public async Task DeleteFile(string fname)
        {
           await storage.Child(fname).DeleteAsync();
        }
        public async Task DeleteFileLink(string path, FirebaseObject<string> f)
        {
            await db.Child(path).Child(f.Key).DeleteAsync();
        }
        // 删除文件链接
        public async Task DeleteFileLinks(string path)
        {
            await db.Child(path).DeleteAsync();
        }
        public async Task<string> GetFileUrl( FirebaseObject<string> f)
        {
            return await storage.Child(f.Object).GetDownloadUrlAsync();
        }
    }
}

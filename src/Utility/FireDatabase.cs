/*
 * Thin generic wrapper over a Firebase realtime database client, where each method addresses one
 * child path and awaits one request. Put replaces the node, Post adds a child under a generated
 * key, Update patches only the given fields, Delete removes the node and Get reads it once as T.
 * Passing a url to the constructor replaces the default endpoint.
 */
using System;
using System.Threading.Tasks;
using Firebase.Database;

namespace SpeedCam.Utility
{
    public class FireDatabase
    {
        FirebaseClient firebaseClient = new FirebaseClient("https://camdata.example"); // 默认版本

        string urlBase = "https://camdata.example";
        public FireDatabase(string url = null)
        {
            // null keeps the default client built by the field initializer.
            if(url != null)
            {
                urlBase = url;
                firebaseClient = new FirebaseClient(url);
            }
        }
        // 覆盖
        public async Task Put<T>(string path, T data)
        {
            await firebaseClient
                        .Child(path)
                        .PutAsync(data);
        }
        // 增加
        public async Task Post<T>(string path, T data)
        {
            await firebaseClient
                        .Child(path)
                        .PostAsync(data);
        }
        // 更新
        public async Task Update<T>(string path, T data)
        {
            await firebaseClient
                    .Child(path)
                    .PatchAsync(data);
        }
        public async Task Delete(string path)
        {
            await firebaseClient.Child(path).DeleteAsync();
        }
        public async Task<T> Get<T>(string path)
        {
            return await firebaseClient
                       .Child(path)
                       .OnceSingleAsync<T>();
        }
    }
}

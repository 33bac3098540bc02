// Stand-in for UnityEngine.WWW, WWWForm, Caching and AssetBundle (Unity engine): real HTTP on a background task; StandInSettings.ServerUrl redirects every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }
    }

    public class WWW : IDisposable
    {
        private const int MaxRedirects = 10;
        /// <summary>
        /// Unity's WWW has no timeout of its own. Here a request fails after 60 seconds, and error
        /// then reads "Request timeout".
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = TimeSpan.FromSeconds(60)
        };

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private byte[] data;
        private string errorText;
        private AssetBundle bundle;

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form, null)
        {
        }

        private WWW(string url, WWWForm form, string cacheFile)
        {
            Task.Run(() => Fetch(url, form, cacheFile));
        }

        private WWW(byte[] cached)
        {
            data = cached;
            done = true;
        }

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            // Only 0 until the request ends and 1 after. Unity reports fractions of the download
            // as it goes.
            get { return done ? 1f : 0f; }
        }

        // Null on success; the message on failure or a non-2xx answer.
        public string error
        {
            get { return done ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return done && data != null ? data : new byte[0]; }
        }

        public string text
        {
            get
            {
                if (!done || data == null)
                {
                    return "";
                }
                return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF');
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && done && errorText == null && data != null)
                {
                    bundle = new AssetBundle(data);
                }
                return bundle;
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
        }

        // A bundle cached at this version is read from the cache folder; otherwise it is downloaded and cached.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string file = Caching.FileFor(url, version);
            if (File.Exists(file))
            {
                return new WWW(File.ReadAllBytes(file));
            }
            return new WWW(url, null, file);
        }

        private async Task Fetch(string target, WWWForm form, string cacheFile)
        {
            try
            {
                var address = new Uri(target);
                for (int redirect = 0; ; redirect++)
                {
                    using (var request = BuildRequest(address, form))
                    using (var response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                    {
                        int code = (int)response.StatusCode;
                        if (code >= 300 && code < 400 && response.Headers.Location != null && redirect < MaxRedirects)
                        {
                            address = new Uri(address, response.Headers.Location);
                            if (code == 303)
                            {
                                form = null;
                            }
                            continue;
                        }
                        data = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                        if (code < 200 || code >= 300)
                        {
                            errorText = code + " " + response.ReasonPhrase;
                        }
                        else if (cacheFile != null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                            File.WriteAllBytes(cacheFile, data);
                        }
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                errorText = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                errorText = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
            }
            done = true;
        }

        // With StandInSettings.ServerUrl set, the request goes there (same path, query and form) and carries the original host.
        private static HttpRequestMessage BuildRequest(Uri address, WWWForm form)
        {
            Uri target = address;
            string server = StandInSettings.ServerUrl;
            if (server != null)
            {
                var baseUri = new Uri(server);
                target = new UriBuilder(baseUri.Scheme, baseUri.Host, baseUri.Port, address.AbsolutePath, address.Query).Uri;
            }
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, target);
            if (server != null)
            {
                request.Headers.Host = address.Authority;
            }
            if (form != null)
            {
                request.Content = new FormUrlEncodedContent(form.fields);
            }
            return request;
        }
    }

    public static class Caching
    {
        private static string Folder
        {
            get { return Path.Combine(StandInSettings.DataPath, "cache"); }
        }

        internal static string FileFor(string url, int version)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(url));
            return Path.Combine(Folder, Convert.ToHexString(hash, 0, 16) + "_" + version);
        }

        public static bool ready
        {
            get { return true; }
        }

        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(FileFor(url, version));
        }

        public static bool ClearCache()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            return true;
        }
    }

    // A downloaded bundle; its file is read as a plain text list of asset names, one per line.
    public class AssetBundle : Object
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal AssetBundle(byte[] content)
        {
            foreach (var line in new UTF8Encoding(false).GetString(content).TrimStart('\uFEFF').Split('\n'))
            {
                string n = line.Trim();
                if (n.Length > 0)
                {
                    names.Add(n);
                }
            }
        }

        private string Match(string name)
        {
            foreach (var n in names)
            {
                if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase))
                {
                    return n;
                }
            }
            return null;
        }

        public bool Contains(string name)
        {
            return Match(name) != null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            string n = Match(name);
            if (n == null)
            {
                return null;
            }
            string key = typeof(T).FullName + ":" + n;
            if (!loaded.TryGetValue(key, out Object asset))
            {
                // The asset is not read from the bundle's data. It is made by Placeholder.Create
                // from the requested type and name, and kept under the type and matched name, so
                // later calls with that pair return the same object.
                asset = Placeholder.Create(typeof(T), name);
                loaded[key] = asset;
            }
            return (T)asset;
        }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            T asset = LoadAsset<T>(name);
            // At most the main asset is returned. Unity also returns the sub-assets stored under
            // that asset, such as the sprites cut from a texture.
            return asset == null ? new T[0] : new[] { asset };
        }
    }
}

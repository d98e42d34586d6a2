// Stand-in for Unity's AssetBundle, Caching and Hash128: a bundle's assets come from the views table as
// Resources.Load builds them ("<bundle>/name" first, else "name"); async loads complete at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        internal static AssetBundle Open(string bundleName, byte[] contents)
        {
            // The contents are ignored, so LoadFromMemory and LoadFromFile never read any bundle
            // data. Assets are found only through the views table, whereas Unity reads them from
            // the bundle's bytes.
            return new AssetBundle { name = bundleName };
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return Open(Path.GetFileName(path), null);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            request.Complete();
            return request;
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return Open("memory-" + Guid.NewGuid().ToString("N"), binary); }

        string Key(string assetName)
        {
            string own = name + "/" + assetName;
            return ViewsTable.HasPrefab(own) ? own : assetName;
        }

        public bool Contains(string assetName) { return ViewsTable.HasPrefab(Key(assetName)); }

        public string[] GetAllAssetNames()
        {
            return ViewsTable.PrefabNames.Where(n => n.StartsWith(name + "/", StringComparison.Ordinal)).Select(n => n.Substring(name.Length + 1)).ToArray();
        }

        public Object LoadAsset(string assetName) { return LoadAsset(assetName, typeof(Object)); }
        public T LoadAsset<T>(string assetName) where T : Object { return LoadAsset(assetName, typeof(T)) as T; }
        public Object LoadAsset(string assetName, Type type)
        {
            if (!this) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            return Resources.Load(Key(assetName), type ?? typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync(string assetName) { return LoadAssetAsync(assetName, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object { return LoadAssetAsync(assetName, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string assetName, Type type)
        {
            var request = new AssetBundleRequest { asset = LoadAsset(assetName, type) };
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The flag is ignored, so assets already loaded from the bundle stay alive; in Unity,
            // passing true also destroys them.
            destroyed = true;
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly uint u0, u1, u2, u3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            u0 = u32_0;
            u1 = u32_1;
            u2 = u32_2;
            u3 = u32_3;
        }

        public bool isValid { get { return (u0 | u1 | u2 | u3) != 0; } }

        public static Hash128 Parse(string hashString)
        {
            string hex = (hashString ?? "").Trim().PadRight(32, '0');
            uint[] parts = new uint[4];
            for (int i = 0; i < 4; i++)
            {
                uint v;
                parts[i] = uint.TryParse(hex.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber, null, out v) ? v : 0u;
            }
            return new Hash128(parts[0], parts[1], parts[2], parts[3]);
        }

        public override string ToString() { return u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8"); }
        public bool Equals(Hash128 other) { return u0 == other.u0 && u1 == other.u1 && u2 == other.u2 && u3 == other.u3; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return (int)(u0 ^ u1 ^ u2 ^ u3); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }

    public static class Caching
    {
        public static bool enabled { get; set; } = true;

        internal static string Folder { get { return Path.Combine(Application.temporaryCachePath, "Bundles"); } }

        public static bool ClearCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }

        public static bool IsVersionCached(string url, int version) { return WWWCacheFile(url, version.ToString()); }
        public static bool IsVersionCached(string url, Hash128 hash) { return WWWCacheFile(url, hash.ToString()); }

        static bool WWWCacheFile(string url, string version) { return File.Exists(WWW.CacheFile(url, version)); }
    }
}

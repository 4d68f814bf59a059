// Stand-in for the parts of the editor the scripts call: session state, an asset database filled by
// CreateAsset, window layouts (only remembered), and the domain load that runs [InitializeOnLoad]
// static constructors. Not the editor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }

    public static class SessionState
    {
        static readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public static bool GetBool(string key, bool defaultValue) => bools.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetBool(string key, bool value) => bools[key] = value;
    }

    public static class AssetDatabase
    {
        static readonly List<(string guid, string path, Object asset)> assets = new List<(string, string, Object)>();

        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            assets.Add((Guid.NewGuid().ToString("N"), path, asset));
        }

        /// <summary>Words match the asset name; "t:Type" matches the asset's type name.</summary>
        public static string[] FindAssets(string filter)
        {
            var words = filter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return assets.Where(a => words.All(w => w.StartsWith("t:")
                    ? a.asset.GetType().Name.Equals(w.Substring(2), StringComparison.OrdinalIgnoreCase)
                    : a.asset.name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(a => a.guid).ToArray();
        }

        public static string GUIDToAssetPath(string guid) => assets.FirstOrDefault(a => a.guid == guid).path ?? "";
        public static Object LoadMainAssetAtPath(string assetPath) => assets.FirstOrDefault(a => a.path == assetPath).asset;
    }

    public static class EditorApplication
    {
        internal static string loadedWindowLayout;

        static readonly HashSet<Type> loaded = new HashSet<Type>();

        /// <summary>
        /// The editor's domain load: runs the static constructor of each [InitializeOnLoad] class, again
        /// on each later load as a fresh domain would. Returns the window layout this load put in place, or null.
        /// </summary>
        public static string LoadAssemblies(params Assembly[] assemblies)
        {
            loadedWindowLayout = null;
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
                if (loaded.Add(type)) RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                else type.TypeInitializer.Invoke(null, null);
            return loadedWindowLayout;
        }
    }

    static class WindowLayout
    {
        public static bool LoadWindowLayout(string path, bool newProjectLayoutWasCreated)
        {
            EditorApplication.loadedWindowLayout = path;
            return true;
        }
    }
}

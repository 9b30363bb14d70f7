// Stand-in for UnityEngine.Resources: Load looks up assets that the host or a test registered under a path (StandIn.Player.RegisterResource);
// nothing is invented. UnloadUnusedAssets completes at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            return s_Assets.TryGetValue(path, out Object o) && o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
        public static T[] LoadAll<T>(string path) where T : Object =>
            s_Assets.Where(kv => kv.Key.StartsWith(path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase) && kv.Value is T && kv.Value != null).Select(kv => (T)kv.Value).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => StandIn.Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
        public static void UnloadAsset(Object assetToUnload) { }
    }
}

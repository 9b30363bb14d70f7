// Stand-in for UnityEngine.SortingLayer: layer names get stable ids on first use ("Default" is 0), as the project's tag manager would assign.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int> { ["Default"] = 0 };

        public static int NameToID(string name)
        {
            if (name == null) return 0;
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                {
                    // ids only need to be unique and stable within the run
                    id = 0x5000 + s_Ids.Count;
                    s_Ids[name] = id;
                }
                return id;
            }
        }
    }
}

// Stand-in for the engine (UnityEngine): layer masks and layer names, for running the game's scripts off the engine.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m = default(LayerMask); m.m_Mask = intVal; return m; }

        // -1 when no layer has that name (names come from EngineHost.LayerNames).
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            string[] names = EngineHost.LayerNames;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            string[] names = EngineHost.LayerNames;
            if (layer < 0 || layer >= names.Length)
            {
                return "";
            }
            return names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames != null)
            {
                foreach (string n in layerNames)
                {
                    int layer = NameToLayer(n);
                    if (layer >= 0)
                    {
                        mask |= 1 << layer;
                    }
                }
            }
            return mask;
        }

        public override string ToString() { return m_Mask.ToString(); }
    }
}

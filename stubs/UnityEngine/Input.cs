// Stand-in for the Unity engine's keyboard input: keys that the host holds or lets go, and the
// default Horizontal and Vertical axes that follow them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        S,
        W,
        Space,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        /// <summary>The host's part: a key of this machine's keyboard goes down or up.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        internal static void Clear() => held.Clear();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                default: return 0f;
            }
        }

        private static float Axis(KeyCode key, KeyCode other) => GetKey(key) || GetKey(other) ? 1f : 0f;
    }
}

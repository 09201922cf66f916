// Stand-in for the Unity engine (UnityEngine): Input, the device's keys. A key pressed through
// PressKey (the device: the host or a test) reads as down for the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key)
        {
            _pressed.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        // At the start of each frame: the keys pressed since the last one are down for this frame.
        internal static void NextFrame()
        {
            _down.Clear();
            _down.UnionWith(_pressed);
            _pressed.Clear();
        }
    }
}

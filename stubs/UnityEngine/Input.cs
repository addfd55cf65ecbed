// Stand-in for UnityEngine.Input: mouse and keys fed by the host's commands (engine not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public static class Input
    {
        static readonly Queue<(bool? press, Vector3 position)> mouseEvents = new Queue<(bool?, Vector3)>();
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysHeld = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static bool buttonDown, buttonUp, buttonHeld;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is tracked here, so any other button number always gives false, unlike
        /// Unity, which also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && buttonUp;
        public static bool GetMouseButton(int button) => button == 0 && buttonHeld;
        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        // host side
        internal static void Press(float x, float y) { mouseEvents.Enqueue((true, new Vector3(x, y, 0))); }
        internal static void Move(float x, float y) { mouseEvents.Enqueue((null, new Vector3(x, y, 0))); }
        internal static void Release() { mouseEvents.Enqueue((false, LastPosition)); }
        static Vector3 LastPosition => mouseEvents.Count > 0 ? mouseEvents.ToArray()[mouseEvents.Count - 1].position : mousePosition;
        internal static void PressKey(KeyCode key) { pendingKeys.Add(key); }

        // per frame: at most one finger event a frame, in order, so down and up each show for exactly one frame
        internal static void NextFrame()
        {
            buttonDown = buttonUp = false;
            if (mouseEvents.Count > 0)
            {
                var (press, position) = mouseEvents.Dequeue();
                mousePosition = position;
                if (press == true) { buttonDown = true; buttonHeld = true; }
                else if (press == false) { buttonUp = buttonHeld; buttonHeld = false; }
            }
            keysUp.Clear(); keysUp.UnionWith(keysHeld);
            keysDown.Clear(); keysDown.UnionWith(pendingKeys);
            // A key counts as held only in the frame after PressKey, unlike Unity, where GetKey
            // stays true for as long as the key is held down.
            keysHeld.Clear(); keysHeld.UnionWith(pendingKeys);
            keysUp.ExceptWith(keysHeld);
            pendingKeys.Clear();
        }

        internal static void Reset()
        {
            mouseEvents.Clear(); pendingKeys.Clear(); keysDown.Clear(); keysHeld.Clear(); keysUp.Clear();
            buttonDown = buttonUp = buttonHeld = false; mousePosition = Vector3.zero;
        }
    }
}

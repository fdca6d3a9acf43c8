// Stand-in for UnityEngine, the game's engine: rounding as the engine does it, input state that
// the host's part sets, and the scene types that the game hands over.
namespace UnityEngine
{
    using System.Collections.Generic;

    public static class Mathf
    {
        /// <summary>Rounds half to even.</summary>
        public static int RoundToInt(float f) => (int)System.Math.Round(f, System.MidpointRounding.ToEven);
    }

    public enum KeyCode { LeftShift }

    public static class Input
    {
        /// <summary>Keys held and mouse buttons pressed this frame, as the host sets them.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new();
        public static readonly HashSet<int> MouseButtonsDown = new();

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);

        public static bool GetMouseButtonDown(int button) => MouseButtonsDown.Contains(button);
    }

    public class Transform { }

    public class GameObject
    {
        public bool activeSelf = true;
    }
}

// Stand-in for the Unity engine (not the engine itself): the host's services that the scripts use.
// The host (example/ or a test) sets each frame's input here; frames are taken as 1/60 s long.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { LeftShift }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<int> mouseButtons = new HashSet<int>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => mouseButtons.Contains(button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        /// <summary>Host side: the input of the next frame; ResetFrame clears it once that frame has run.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetMouseButton(int button) => mouseButtons.Add(button);
        public static void SetKeyDown(KeyCode key) => keysDown.Add(key);

        public static void ResetFrame()
        {
            axes.Clear();
            mouseButtons.Clear();
            keysDown.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; } = 1f / 60;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("ERROR: " + message);
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>Raises quitting; the host ends itself, the process is not killed here.</summary>
        public static void Quit() => quitting?.Invoke();
    }
}

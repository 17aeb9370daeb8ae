// Stand-in for the Unity engine: Application (data path, quit, scene loading handed to sceneBuilder) and AsyncOperation.
using System;
using System.IO;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here; Unity also reports values in between.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public static class Application
    {
        /// Stand-in only: composes scene `name` (additive or not) when the engine loads it.
        public static Action<string, bool> sceneBuilder;
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// Always playing and never editor in this stub.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        internal static bool quitting;

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void LoadLevel(string name) => EngineLoop.loads.Add((name, false, null));
        /// <summary>
        /// The index is turned into a scene name here; Unity loads by build index.
        /// </summary>
        public static void LoadLevel(int index) => LoadLevel(index.ToString());
        public static void LoadLevelAdditive(string name) => EngineLoop.loads.Add((name, true, null));
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            var op = new AsyncOperation();
            EngineLoop.loads.Add((name, true, op));
            return op;
        }

        public static void Quit()
        {
            if (quitting) return;
            quitting = true;
            foreach (MonoBehaviour b in EngineLoop.behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled) EngineLoop.Call(b, "OnApplicationQuit", null);
        }
        public static void OpenURL(string url) => Console.WriteLine("[engine] open URL " + url);

        internal static void Reset() { quitting = false; loadedLevelName = ""; }
    }
}

// Stand-in for the Unity engine: Screen, Resolution, QualitySettings and Cursor (settings held, nothing shown).
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static Resolution[] resolutions => Array.ConvertAll(new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080), (2560, 1440) },
            r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 });

        /// <summary>
        /// Takes effect at once and ignores full, unlike Unity, which applies the size after the
        /// frame and also sets full-screen mode.
        /// </summary>
        public static void SetResolution(int w, int h, bool full)
        {
            if (w <= 0 || h <= 0) return;
            width = w; height = h;
        }
        internal static void Reset()
        {
            width = 1920; height = 1080;
            QualitySettings.vSyncCount = 1; QualitySettings.level = 0;
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
        public static int level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }
}

// Stand-in for the Unity engine: Application (level loading through the start's scene builders, quit, URLs, screenshots).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static readonly byte[] blankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static int targetFrameRate { set => Host.targetFrameRate = value; }

        // Loads happen at the end of the current frame; isDone is true from then on.
        public static AsyncOperation LoadLevelAsync(int index) => Queue(index, false);
        public static AsyncOperation LoadLevelAsync(string levelName) => Queue(levelName, false);
        public static AsyncOperation LoadLevelAdditiveAsync(int index) => Queue(index, true);
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => Queue(levelName, true);
        public static void LoadLevelAdditive(string name) => Queue(name, true);

        static AsyncOperation Queue(object key, bool additive)
        {
            var op = new AsyncOperation();
            Host.QueueLoad(key, additive, op);
            return op;
        }

        // At the end of the frame every live script gets OnApplicationQuit; CancelQuit there keeps the game running.
        public static void Quit() => Host.quitPending = true;
        public static void CancelQuit() => Host.quitCancelled = true;

        public static void OpenURL(string url) => Host.OpenedUrls.Add(url);

        public static void CaptureScreenshot(string filename)
        {
            try { File.WriteAllBytes(filename, blankPng); }
            catch (Exception e) { Debug.LogError(e.Message); return; }
            Host.Screenshots.Add(filename);
        }
    }
}

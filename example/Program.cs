using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Starts the game as the Unity player does: loads the first scene, LoadScene, sends the
    /// launch pause message, and runs the frame loop until the start-up has loaded the chapter or
    /// the map scene (or the time limit passes), then quits.
    /// </summary>
    public static class Program
    {
        public const double TIME_LIMIT_SECONDS = 60;

        public static int Main(string[] args)
        {
            if (args.Length > 0)
                StandInSettings.ServerUrl = args[0];

            bool reached = Start(TIME_LIMIT_SECONDS);
            Console.WriteLine(reached
                ? "Start-up reached " + SceneManager.GetActiveScene().name
                : "Start-up did not reach the chapter or map scene within " + TIME_LIMIT_SECONDS + " s");
            EngineLoop.Quit();
            return reached ? 0 : 1;
        }

        /// <summary>
        /// Loads the first scene and runs frames until the chapter or map scene is loaded.
        /// </summary>
        public static bool Start(double timeLimitSeconds)
        {
            EngineLoop.Reset(LoadScene.NAME);
            LoadScene.Build();
            EngineLoop.Launch();
            return EngineLoop.RunUntil(IsStartFinished, timeLimitSeconds);
        }

        public static bool IsStartFinished()
        {
            string scene = SceneManager.GetActiveScene().name;
            return scene == "MapScene" || scene == "ChapterScene";
        }
    }
}

/*
 * Provides the shared test harness. It resets the engine and the game's static settings, gives
 * each test its own data folder, and keeps one game server for the whole process. It also sends
 * the game's browser launches to a log file. Tests run one at a time because all of this state is
 * static. Tests call Fresh from their constructors, then Boot or load scenes, drive input with
 * Run, read results with Screen, Named and Browsed, and step game time with WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GameServerStub;
using SYSALIN;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh engine, data folder and server for each test; the game keeps its state in statics.</summary>
    public static class World
    {
        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        static GameServer server;
        /// <summary>
        /// The process id in the name keeps separate test processes from mixing their browsed URLs.
        /// </summary>
        public static readonly string BrowserLog = Path.Combine(Path.GetTempPath(), "game-tests-browser-" + Environment.ProcessId + ".log");

        /// <summary>
        /// The server is created on first use and kept for the whole process; Fresh only resets its
        /// LatestVersion.
        /// </summary>
        public static GameServer Server => server ??= new GameServer(GameServer.FreePort(), GlobalCfg.v).Start();

        static World()
        {
            string script = BrowserLog + ".sh";
            // BROWSER points at a shell script that appends its first argument to the log, so
            // opening a URL only records it.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> \"" + BrowserLog + "\"\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            setenv("BROWSER", script, 1);
        }

        /// <summary>Empty engine and data folder; the game's settings point at the test server.</summary>
        public static void Fresh()
        {
            Engine.Reset();
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Application.persistentDataPath = dir;
            // Clears the URLs opened by the previous test.
            File.Delete(BrowserLog);
            Server.LatestVersion = GlobalCfg.v;
            GlobalCfg.serverUrl = Server.Url;
            GlobalCfg.Status = "0";
            SceneLoader.FirstTime = true;
            SceneLoader.StatusCheckCompleted = false;
            SceneLoader.prefab_preloadcanvas = SceneLoader.prefab_preloadcanvasblack = null;
            Gameplay.FadeComplete = true;
            Gameplay.PostScore = 0;
            Gameplay.heroDied = false;
            Gameplay.data = null;
            Gameplay.gameMode = 1;
            GameplayCommon.timeStopped = false;
            Tank.placeOnsideA = CameraGameplay.sideA = true;
            Gameplay.preloadFrameCntr = GameplayMM.preloadFrameCntr = 0;
            Time.timeScale = 1f;
            // A fixed seed makes random choices in the scenes repeat from run to run.
            UnityEngine.Random.InitState(7);
        }

        /// <summary>Starts the host's first scene and runs frames until the main menu is up.</summary>
        public static void Boot()
        {
            Play.Scenes.Register();
            Engine.LoadScene("start");
            WaitFor(() => Engine.ActiveScene == "main menu" && MenuMain.mm_instance != null, 10f);
            Run("wait 1");
        }

        public static string Run(string command) => Play.Program.Run(command);

        public static string Screen => Play.Program.Show();

        public static string[] Browsed => File.Exists(BrowserLog) ? File.ReadAllLines(BrowserLog) : new string[0];

        /// <summary>Runs frames until the condition holds; fails after the given game seconds.</summary>
        public static void WaitFor(Func<bool> condition, float seconds)
        {
            // Time is counted in FrameTime steps of game time, not wall-clock time; on timeout the
            // failure message includes the screen dump and the engine errors.
            for (float t = 0; !condition(); t += Engine.FrameTime)
            {
                Assert.True(t < seconds, "timed out; screen:\n" + Screen + string.Join("\n", Engine.Errors));
                Engine.Frame();
            }
        }

        /// <summary>
        /// Searches from the newest object back, so the latest active object with that name wins.
        /// </summary>
        public static GameObject Named(string name) =>
            Engine.SceneObjects.Reverse().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }
}

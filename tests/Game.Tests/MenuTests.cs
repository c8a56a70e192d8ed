/*
 * Drives the game's start-up check and main menu end to end, with real scenes, clicks and waits.
 * Each test starts from World.Fresh in the constructor. It then boots the host's scenes with
 * World.Boot and drives input with World.Run. It checks the World.Screen text dump, the game's
 * static settings and the URLs the BROWSER script logged. Dispose fails any test that left engine
 * errors behind. Tests that need a saved profile call SaveProfile before booting, so the menu
 * finds it at start-up.
 */
using System.IO;
using System.Linq;
using GameServerStub;
using SYSALIN;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start-up check and the main menu's buttons, driven through the host's scenes.</summary>
    public class MenuTests : System.IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each one gets an empty engine, a new
        /// data folder and reset game statics.
        /// </summary>
        public MenuTests() => World.Fresh();

        /// <summary>
        /// Runs after every test, so an error recorded by the engine fails the test even when all
        /// of its own asserts passed.
        /// </summary>
        public void Dispose() => Assert.Empty(Engine.Errors);

        static void SaveProfile(int level)
        {
            // Writes profile slot 0 and makes active.pro point at it. The level sets what the menu
            // shows: at level 1 Continue stays hidden, at level 2 it is shown, and at level 3 New
            // Game asks for confirmation first.
            new ProfileData { nick = "ana", level = level, score = 500 }.write(0);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "active.pro"), "0");
        }

        /// <summary>
        /// Named only matches active objects, so a button that has been deactivated counts as not
        /// shown.
        /// </summary>
        static bool Shown(string name) => World.Named(name) != null;

        [Fact]
        public void StartupCheckReadsTheMachineAndTheServer()
        {
            World.Boot();
            // The expected serial is the host's machine id file with surrounding whitespace
            // trimmed; GameSerialMD5 must equal the MD5 helper's hash of that same text.
            string id = File.ReadAllText("/etc/machine-id").Trim();
            Assert.Equal(id, GlobalCfg.GameSerial);
            Assert.Equal(MD5.md5(id), GlobalCfg.GameSerialMD5);
            // World.Fresh makes the test server report GlobalCfg.v, so the latest version equals
            // the running one: the version line says up-to-date and the update button stays
            // hidden.
            Assert.Equal(GlobalCfg.v, GlobalCfg.latestVersion);
            Assert.Equal("0", GlobalCfg.Status);
            string screen = World.Screen;
            Assert.Contains("text text_serial: " + id, screen);
            Assert.Contains("label: " + id, screen);
            Assert.Contains("text text_version: v" + GlobalCfg.v + " <color=#22ff22>(up-to-date)</color>", screen);
            Assert.False(Shown("btn_update"));
            // No active.pro was written in this test, so the menu shows the Guest profile.
            Assert.Contains("text text_profile_nick: Guest", screen);
        }

        [Fact]
        public void VersionLineWhenTheServerCannotBeReachedOrIsNewer()
        {
            // FreePort picks a port with no server listening on it, so the version request fails;
            // the game leaves latestVersion empty and switches to offline mode.
            GlobalCfg.serverUrl = "http://127.0.0.1:" + GameServer.FreePort() + "/";
            World.Boot();
            Assert.Equal("", GlobalCfg.latestVersion);
            Assert.True(GlobalCfg.OfflineMode);
            Assert.Contains("(unable to check version, connection not established)", World.Screen);
            Assert.False(Shown("btn_update"));

            // Fresh also points serverUrl back at the running test server, which now reports 9.9,
            // so the second boot finds a newer version and stays online.
            World.Fresh();
            World.Server.LatestVersion = "9.9";
            World.Boot();
            Assert.Contains("<color=#ff2222>(new version available: v9.9)</color>", World.Screen);
            Assert.False(GlobalCfg.OfflineMode);
            // The update button opens downloadUpdateUrl; the BROWSER script set up by World
            // appends it to the log, and this is the only line there.
            World.Run("click btn_update");
            Assert.Equal(new[] { GlobalCfg.downloadUpdateUrl }, World.Browsed);
        }

        [Fact]
        public void LicenceFileForAnotherSerialKeepsTheDemo()
        {
            // The licence file holds the hash of a different id, so it does not match this
            // machine: Status stays "0" and the buy button remains.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "license.lic"), MD5.md5("another machine"));
            World.Boot();
            Assert.Equal("0", GlobalCfg.Status);
            Assert.True(Shown("btn_buy_the_game"));
        }

        [Fact]
        public void IntroGlidesPastBothLinesFiresAndPopsTheLogo()
        {
            // Loads the start scene directly, rather than through World.Boot, which would wait for
            // the main menu; this way the intro's camera path can be timed from its start.
            Play.Scenes.Register();
            Engine.LoadScene("start");
            // The intro is considered running once the main camera carries a
            // GOActivityManagerTime.
            World.WaitFor(() => Camera.main != null && Camera.main.GetComponent<GOActivityManagerTime>() != null, 10f);
            Transform cam = Camera.main.transform;
            Assert.True(GameplayMM.introMusicStatic.isPlaying);
            // Each Engine.Run advances game time further, so the camera is checked at about 7.6 s,
            // 16.1 s and 28.1 s after the wait, each time within 0.5 units of a waypoint.
            Engine.Run(7.6f);
            Assert.True((cam.position - new Vector3(50, 30, 30)).magnitude < 0.5f, cam.position.ToString());
            Engine.Run(8.5f);
            Assert.True((cam.position - new Vector3(30, 3, 5)).magnitude < 0.5f, cam.position.ToString());
            // The time at the third waypoint is the earliest moment both tanks may report as their
            // firing start.
            float fired = Time.time;
            Engine.Run(12f);
            Assert.True((cam.position - new Vector3(70, 3, 53)).magnitude < 0.5f, cam.position.ToString());
            bool shellsFlew = false;
            // Checks 540 frames, and any frame with an active ProjectileRotated counts, so shells
            // that vanish before the loop ends are still seen.
            for (int i = 0; i < 9 * 60; i++)
            {
                Engine.Frame();
                shellsFlew |= Engine.SceneObjects.Any(g => g.activeInHierarchy && g.GetComponent<ProjectileRotated>() != null);
            }
            Assert.True(shellsFlew);
            Assert.True(GameplayMM.left_tank1.firingStarted >= fired && GameplayMM.right_tank1.firingStarted >= fired);
            Assert.True((cam.position - new Vector3(85, 10, 29)).magnitude < 0.5f, cam.position.ToString());
            Engine.Run(3f);
            // Named scans scene objects from newest to oldest, so this finds the latest active
            // logo clone, which must have popped to scale 2.
            var logo = World.Named("logo(Clone)");
            Assert.NotNull(logo);
            Assert.Equal(new Vector3(2, 2, 2), logo.transform.localScale);
            // After the logo appears the camera keeps moving: two samples 5 s apart differ by more
            // than one unit, and its height is 10 to three decimal places.
            Vector3 before = cam.position;
            Engine.Run(5f);
            Assert.True((cam.position - before).magnitude > 1f);
            Assert.Equal(10f, cam.position.y, 3);
        }

        [Fact]
        public void NewGameGoesToGameplay()
        {
            World.Boot();
            World.Run("click btn_new_game");
            // Loading the scene takes several frames; WaitFor fails after 3 game seconds.
            World.WaitFor(() => Engine.ActiveScene == "gameplay", 3f);
            Assert.Equal(1, Gameplay.curLevel);
        }

        [Fact]
        public void NewGameAsksFirstWhenTheSavedProfileIsPastLevelOne()
        {
            SaveProfile(3);
            World.Boot();
            World.Run("click btn_new_game");
            // The saved level 3 is past level one, so New Game opens the confirmation panel
            // instead. No closes the panel without starting; a second click followed by Yes loads
            // gameplay.
            Assert.True(Shown("menu_new_game_confirmation(Clone)"));
            World.Run("click btn_no");
            Assert.False(Shown("menu_new_game_confirmation(Clone)"));
            World.Run("click btn_new_game");
            World.Run("click btn_yes");
            World.WaitFor(() => Engine.ActiveScene == "gameplay", 3f);
        }

        [Fact]
        public void ContinueAndChangeProfileInTheDemo()
        {
            SaveProfile(2);
            World.Boot();
            Assert.True(Shown("btn_continue"));
            // With a saved game at level 2, Continue is the first selected control; at level 1 it
            // is New Game instead.
            Assert.Equal("btn_continue", EventSystem.current.currentSelectedGameObject.name);
            Assert.Contains("text text_profile_nick: ana", World.Screen);
            World.Run("click btn_continue");
            // Continuing from level 2 shows the demo-completed message and does not load a level.
            // Change Profile is then refused with a message, and after one second the scene is
            // still the main menu.
            Assert.Contains("Congrats, you completed the demo level! :)", World.Screen);
            World.Run("click btn_ok");
            World.Run("click btn_change_profile");
            Assert.Contains("text msg_text: Not available in demo mode.", World.Screen);
            World.Run("wait 1");
            Assert.Equal("main menu", Engine.ActiveScene);
        }

        [Fact]
        public void NoSavedProfileHidesContinue()
        {
            SaveProfile(1);
            World.Boot();
            Assert.False(Shown("btn_continue"));
            Assert.Equal("btn_new_game", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void MultiplayerCreditsAndInstructionsPanelsClose()
        {
            World.Boot();
            World.Run("click btn_multiplayer");
            Assert.Contains("text msg_text: Multiplayer mode coming in v2.0", World.Screen);
            World.Run("click btn_ok");
            Assert.DoesNotContain("Multiplayer mode", World.Screen);
            // Credits and Instructions each open a cloned panel that OK removes, while the
            // multiplayer notice is only a message that OK clears.
            foreach (string panel in new[] { "credits", "instructions" })
            {
                World.Run("click btn_" + panel);
                Assert.True(Shown("menu_" + panel + "(Clone)"));
                World.Run("click btn_ok");
                Assert.False(Shown("menu_" + panel + "(Clone)"));
            }
        }

        [Fact]
        public void HallOfFameAndBuyOpenTheBrowserAndPaymentIsRefused()
        {
            World.Boot();
            World.Run("click btn_hall_of_fame");
            // The button rests for two seconds after opening the page, so a double click opens it once.
            World.Run("click btn_hall_of_fame");
            // While the button rests it is missing from the screen dump altogether; after 2.1 s it
            // is back.
            Assert.DoesNotContain("btn_hall_of_fame", World.Screen);
            World.Run("wait 2.1");
            Assert.Contains("btn_hall_of_fame", World.Screen);
            World.Run("click btn_buy_the_game");
            // The hall-of-fame URL is hiscoreUrl followed by the nick and the score, here Guest/0.
            // Each opening appends one log line, so the double click left one entry.
            Assert.Equal(new[] { GlobalCfg.hiscoreUrl + "Guest/0", GlobalCfg.purchaseUrl }, World.Browsed);
            // The test server does not confirm the payment, so Status stays "0" and no licence
            // file is written.
            World.Run("click btn_verify_payment");
            Assert.Contains("Unable to verify payment.", World.Screen);
            Assert.Equal("0", GlobalCfg.Status);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "license.lic")));
        }

        [Fact]
        public void TabMovesBetweenFields()
        {
            World.Boot();
            var system = EventSystem.current;
            Assert.Equal("btn_new_game", system.currentSelectedGameObject.name);
            // Tab moves from New Game to Options. With LeftShift held, two Tabs step back past New
            // Game to Multiplayer, so Multiplayer comes just before New Game in tab order.
            World.Run("key Tab");
            Assert.Equal("btn_options", system.currentSelectedGameObject.name);
            World.Run("hold LeftShift");
            World.Run("key Tab");
            World.Run("key Tab");
            Assert.Equal("btn_multiplayer", system.currentSelectedGameObject.name);
        }

        [Fact]
        public void QuitEndsTheHostLoop()
        {
            World.Boot();
            World.Run("click btn_quit");
            // Quit only sets the host's QuitRequested flag, so the test process keeps running.
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void GameOverPostsTheScoreThatTheHiscoresList()
        {
            World.Boot();
            World.Run("click btn_new_game");
            // Also waits for the game-over prefab to be loaded, because the test instantiates it
            // by hand below.
            World.WaitFor(() => Engine.ActiveScene == "gameplay" && Gameplay.prefab_menu_gameover != null, 3f);
            int before = World.Server.Scores.Count;
            // PostScore and the pps counter both hold 300 before the panel is created.
            Gameplay.PostScore = 300;
            Gameplay.pps.reset();
            Gameplay.pps.set(300);
            GlobalCfg.curProfile.nick = "ana";
            Object.Instantiate(Gameplay.prefab_menu_gameover);
            World.Run("wait 0.1");
            Assert.Contains("text text_score: You final score is: 300", World.Screen);
            // Creating the panel posts exactly one score to the test server within 0.1 s.
            Assert.Equal(before + 1, World.Server.Scores.Count);
            // Fetches the hiscore page for this nick and score from the test server and expects
            // the entry in the form nick, space, score.
            string page = new System.Net.Http.HttpClient().GetStringAsync(GlobalCfg.hiscoreUrl + "ana/300").Result;
            Assert.Contains("ana 300", page);
        }
    }
}

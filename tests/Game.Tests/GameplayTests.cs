/*
 * Plays whole levels through the scene host as a player would. Each test resets the world, boots
 * it, clicks new game and waits for the gameplay scene and its camera controls, then feeds input
 * commands and waits on game state. Helpers drop pooled shells at chosen points to stand in for
 * hits, aim and range the hero's turret by feedback, and reach into AIBase by reflection to run
 * one firing correction with chosen inputs. Assertions read HUD texts, scores, pool free counts,
 * camera poses and the saved profile.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using SYSALIN;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Playing a level, run from the host as a player runs it, and the rules that play rests on.</summary>
    public class GameplayTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so World.Fresh runs before each one.
        /// </summary>
        public GameplayTests() => World.Fresh();

        /// <summary>
        /// xUnit calls Dispose after each test, so any error the engine logged during play fails
        /// that test even when its own asserts passed.
        /// </summary>
        public void Dispose() => Assert.Empty(Engine.Errors);

        static Tank Hero => Gameplay.directHeroTank;

        /// <summary>
        /// The first active object tagged "tank" whose Tank is not the player's; null once no such
        /// tank remains.
        /// </summary>
        static Tank Enemy => Engine.SceneObjects.Where(g => g.activeInHierarchy && g.tag == "tank")
            .Select(g => g.GetComponent<Tank>()).FirstOrDefault(t => !t.player);

        /// <summary>
        /// Objects still waiting in a pool, so a fall in this count after an action means the game
        /// took one out, for example to show an explosion.
        /// </summary>
        static int Free(int pool) => Pool.pools[pool].pool.Count;

        static void StartLevel()
        {
            World.Boot();
            World.Run("click btn_new_game");
            // Both conditions are needed: the scene name changes before the camera controls are
            // present, and the wait fails after 5 s.
            World.WaitFor(() => Engine.ActiveScene == "gameplay" && Camera.main.GetComponent<CameraGameplayControls>() != null, 5f);
            Engine.Frame();
        }

        /// <summary>
        /// The 12 s bound covers the start countdown, during which the HUD reads "Reloading".
        /// </summary>
        static void WaitUntilReloaded() => World.WaitFor(() => Gameplay.reload_text.text == "Reloaded", 12f);

        /// <summary>A shell from the game's pool let go at a point (it lands where it is).</summary>
        static void Drop(Vector3 at)
        {
            // The shell is taken straight off the pool and placed before it is activated, so it
            // appears at the point. The 0.1 s of play lets it hit, so the caller can assert on
            // damage right after.
            var shell = (GameObject)Pool.pools[Pool.TANK_SHELL_IDX].pool.Pop();
            shell.transform.position = at;
            shell.SetActive(true);
            Engine.Run(0.1f);
        }

        [Fact]
        public void LevelIsBuiltWithHudCountdownAndGo()
        {
            StartLevel();
            Assert.Equal("Score: 0\nLevel: 1", Gameplay.scoreLevel_text.text);
            Vector3 p = Hero.transform.position;
            // The hero starts on one of six spots: three x values by two z values.
            Assert.Contains(p.x, new[] { 32.5f, 50f, 67.5f });
            Assert.Contains(p.z, new[] { 12.25f, 47.75f });
            Assert.NotNull(Enemy.GetComponent<AINormal>());
            Assert.Equal(2, Engine.SceneObjects.Count(g => g.activeInHierarchy && g.tag == "tank"));
            // The countdown text reads 10 or 9, depending on whether a second has already passed.
            Assert.Matches(@"^Get Ready: (9|10)$", World.Named("text").GetComponent<UnityEngine.UI.Text>().text);
            Assert.StartsWith("Reloading", Gameplay.reload_text.text);
            // Once the countdown object is gone, the go sound plays and the gun reads as loaded.
            World.WaitFor(() => World.Named("toplefttext(Clone)") == null, 12f);
            Assert.True(Gameplay.audio_go.isPlaying);
            Assert.Equal("Reloaded", Gameplay.reload_text.text);
        }

        [Fact]
        public void DriveTurnTurretRaiseBarrelAndFireWithReload()
        {
            StartLevel();
            WaitUntilReloaded();
            Vector3 start = Hero.transform.position, ahead = Hero.transform.up;
            World.Run("hold Tank Forward/Backward 1");
            World.Run("wait 2");
            // At full throttle the track animation runs at four times maxSpeed, twice the rate
            // seen when turning in place.
            Assert.Equal(Hero.maxSpeed * 4f, Hero.track_left.GetComponent<Animation>()["forward"].speed);
            World.Run("release Tank Forward/Backward");
            World.Run("wait 1");
            // transform.up serves as the tank's heading, so the tank must have gained over 2 units
            // along its starting heading while staying at the same height to three decimals.
            Assert.True(Vector3.Dot(Hero.transform.position - start, ahead) > 2f);
            Assert.Equal(start.y, Hero.transform.position.y, 3);

            Vector3 turret = Hero.top.transform.forward;
            World.Run("hold Turret Right/Left 1");
            World.Run("wait 1");
            World.Run("release Turret Right/Left");
            World.Run("hold Turret Up/Down 1");
            World.Run("wait 1.5");
            World.Run("release Turret Up/Down");
            // A dot product below 0.996 means the turret's heading turned by more than about 5.1
            // degrees.
            Assert.True(Vector3.Dot(turret, Hero.top.transform.forward) < 0.996f);
            Assert.InRange(Hero.tubeAngle, 290f, 330f);

            World.Run("key Fire");
            Engine.Frame();
            float fired = Hero.firingStarted;
            var shell = Engine.SceneObjects.Select(g => g.GetComponent<ProjectileRotated>())
                .Single(p => p != null && p.gameObject.activeInHierarchy && p.tank == Hero);
            // Right after firing, the reload text counts down from 5 in red.
            Assert.Equal("Reloading 5", Gameplay.reload_text.text);
            Assert.Equal(Color.red, Gameplay.reload_text.color);
            // The shell must finish first, and then the reload ends 4.99 to 5.03 s after
            // firingStarted, turning green.
            World.WaitFor(() => !shell.gameObject.activeSelf, 5f);
            World.WaitFor(() => Gameplay.reload_text.text == "Reloaded", 6f);
            Assert.InRange(Time.time - fired, 4.99f, 5.03f);
            Assert.Equal(Color.green, Gameplay.reload_text.color);
        }

        [Fact]
        public void TracksRunAtHalfRateWhenTurningInPlaceAndStopMirrored()
        {
            StartLevel();
            World.Run("hold Tank Right/Left 1");
            World.Run("wait 2");
            var left = Hero.track_left.GetComponent<Animation>();
            var right = Hero.track_right.GetComponent<Animation>();
            // Turning in place runs the left track forward and the right one backward, each at
            // twice maxSpeed.
            Assert.True(left.IsPlaying("forward") && right.IsPlaying("backward"));
            Assert.Equal(Hero.maxSpeed * 2f, left["forward"].speed);
            Assert.Equal(Hero.maxSpeed * 2f, right["backward"].speed);
            World.Run("release Tank Right/Left");
            World.Run("wait 2");
            // After release both tracks stop and the turn direction returns to 0.
            Assert.False(left.isPlaying || right.isPlaying);
            Assert.Equal(0, Hero.tankTurnDir);
        }

        [Fact]
        public void ShellLandingNearTheCameraShakesIt()
        {
            StartLevel();
            Transform cam = Camera.main.transform;
            // The camera starts with no local rotation, so any angle left after the blast is
            // shake.
            Assert.Equal(Vector3.zero, cam.localEulerAngles);
            int explosions = Free(Pool.EXPLOSION_STANDARD_IDX);
            // The spot is 4 units to the camera's right at height 1.5. The explosion pool
            // shrinking marks the blast, and one more frame lets the camera react.
            Vector3 spot = cam.position + cam.right * 4f;
            Drop(new Vector3(spot.x, 1.5f, spot.z));
            World.WaitFor(() => Free(Pool.EXPLOSION_STANDARD_IDX) < explosions, 2f);
            Engine.Frame();
            Assert.NotEqual(Vector3.zero, cam.localEulerAngles);
        }

        [Fact]
        public void ShellFiredBehindTheTankSplashesInTheWater()
        {
            StartLevel();
            WaitUntilReloaded();
            Vector3 ahead = Hero.transform.up;
            World.Run("hold Tank Right/Left 1");
            // Turns until the heading is reversed to within about 14 degrees (a dot product below
            // -0.97).
            World.WaitFor(() => Vector3.Dot(Hero.transform.up, ahead) < -0.97f, 15f);
            World.Run("release Tank Right/Left");
            World.Run("hold Turret Up/Down 1");
            World.Run("wait 1.5");
            World.Run("release Turret Up/Down");
            int splashes = Free(Pool.WATER_SPLASHES_BULLETS_IDX);
            World.Run("key Fire");
            // The shot, fired after the tank turns about, must take a water splash from its pool
            // within 6 s.
            World.WaitFor(() => Free(Pool.WATER_SPLASHES_BULLETS_IDX) < splashes, 6f);
        }

        [Fact]
        public void ShellsHurtByDistanceBurnBelowFiftyAndWreckTheTank()
        {
            StartLevel();
            Tank enemy = Enemy;
            Transform t = enemy.transform;
            // A shell 0.65 ahead and 1.5 above the enemy leaves its health at 80 with no fire yet.
            Drop(t.position + t.forward * 0.65f + t.up * 1.5f);
            Assert.Equal(80, enemy.health);
            Assert.False(enemy.small_fire.activeSelf);
            // Directly above at 1.2 the next shell leaves 30, below 50, and the small fire shows.
            Drop(t.position + t.up * 1.2f);
            Assert.Equal(30, enemy.health);
            Assert.True(enemy.small_fire.activeSelf);
            int fires = Free(Pool.FIRE_IDX);
            // A shell 0.3 ahead of the enemy's centre wrecks it. The wreck appears, the score
            // reads 100, and the tank pool regains all but one, the hero's.
            Drop(t.position + t.forward * 0.3f);
            Assert.False(enemy.gameObject.activeSelf);
            Assert.Contains(Engine.SceneObjects, g => g.activeInHierarchy && g.tag == "tank_broken");
            Assert.Equal("Score: 100\nLevel: 1", Gameplay.scoreLevel_text.text);
            Assert.Equal(Pool.MAX_TANKS - 1, Free(Pool.TANK_IDX));
            // After 34 s the fire pool is back to the count taken while the tank still burned, so
            // the wreck's flames have been returned.
            World.Run("wait 34");
            Assert.Equal(fires, Free(Pool.FIRE_IDX));
            var wreck = Engine.SceneObjects.Single(g => g.activeInHierarchy && g.tag == "tank_broken");
            // A shell on the wreck removes it, filling the broken-tank pool again.
            Drop(wreck.transform.position);
            Assert.False(wreck.activeSelf);
            Assert.Equal(Pool.MAX_TANKS_BROKEN, Free(Pool.TANK_BROKEN_IDX));

            // The hero's wreck and its flame are the ones just returned to their pools.
            Drop(Hero.transform.position + Hero.transform.forward * 0.3f);
            // The hero's wreck reuses the same pooled object and is sent spinning.
            Assert.True(wreck.activeSelf);
            Assert.NotEqual(Vector3.zero, wreck.GetComponent<Rigidbody>().angularVelocity);
            World.Run("wait 1.5");
            var flame = Engine.SceneObjects.Single(g => g.activeInHierarchy && g.GetComponent<Fire>() != null);
            // The hero's flame is at full volume 1.5 s after the hit.
            Assert.Equal(1f, flame.GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void CameraViewsEndExactlyAndTheOverviewIsHeld()
        {
            StartLevel();
            Transform cam = Camera.main.transform, top = Hero.top.transform;
            World.Run("key Close camera");
            World.WaitFor(() => CameraGameplay.mode == 1, 1f);
            // The close view sits 0.5 up and 1.6 behind the turret in its own frame, parented to
            // it.
            Assert.True(cam.position == top.position + top.rotation * new Vector3(0, 0.5f, -1.6f));
            Assert.Equal(top, cam.parent);
            World.Run("key Sideline camera");
            World.WaitFor(() => CameraGameplay.mode == 3, 2f);
            Assert.Null(cam.parent);
            World.Run("key Overview camera");
            World.WaitFor(() => CameraGameplay.mode == 4, 2f);
            // The overview holds the camera at mapCamMode4Y to three decimals.
            Assert.Equal(Gameplay.mapCamMode4Y, cam.position.y, 3);
            World.Run("key Default camera");
            World.WaitFor(() => CameraGameplay.mode == 2, 2f);
            // The default view sits 1 up and 3.6 behind the turret.
            Vector3 onTank = top.position + top.rotation * new Vector3(0, 1f, -3.6f);
            Assert.True(cam.position == onTank);

            // Holding the temporary overview lifts the camera to the overview height, and
            // releasing it returns to the default view.
            World.Run("hold Temporary overview");
            World.Run("wait 1");
            Assert.Equal(Gameplay.mapCamMode4Y, cam.position.y, 3);
            World.Run("release Temporary overview");
            World.Run("wait 1");
            Assert.True(cam.position == top.position + top.rotation * new Vector3(0, 1f, -3.6f));

            // The overview looks along yaw 270; the tank turns back past north while it is up.
            World.Run("hold Tank Right/Left 1");
            // Turn right until the turret's yaw passes 100, switch to the overview, then turn back
            // until the yaw is under 45.
            World.WaitFor(() => top.eulerAngles.y > 100f, 10f);
            World.Run("release Tank Right/Left");
            World.Run("key Overview camera");
            World.WaitFor(() => CameraGameplay.mode == 4, 2f);
            World.Run("hold Tank Right/Left -1");
            World.WaitFor(() => top.eulerAngles.y < 45f, 10f);
            World.Run("release Tank Right/Left");
            World.Run("wait 2");
            bool longWay = false;
            World.Run("key Default camera");
            // From the overview's yaw of 270 to a turret under 45, the short way passes 360. Any
            // frame with a yaw between 90 and 260 means the camera swung the long way through 180.
            World.WaitFor(() => { longWay |= cam.eulerAngles.y > 90f && cam.eulerAngles.y < 260f; return CameraGameplay.mode == 2; }, 2f);
            Assert.False(longWay);
        }

        [Fact]
        public void PauseWithQuitNoResumesYesGoesToTheMainMenu()
        {
            StartLevel();
            World.Run("key Quit");
            Assert.NotNull(World.Named("menu_quit(Clone)"));
            Assert.Equal(0f, Time.timeScale);
            Assert.Null(Hero.GetComponent<TankControls>());
            World.Run("click btn_no");
            Assert.Null(World.Named("menu_quit(Clone)"));
            Assert.Equal(1f, Time.timeScale);
            Assert.NotNull(Hero.GetComponent<TankControls>());
            World.Run("key Quit");
            World.Run("click btn_yes");
            World.WaitFor(() => Engine.ActiveScene == "main menu", 3f);
        }

        [Fact]
        public void EnemyAimsFiresAndCorrectsUntilItHitsTheHero()
        {
            // The seed fixes the random draws, so the enemy's shots repeat from run to run.
            Random.InitState(6);
            StartLevel();
            Tank enemy = Enemy;
            int shots = 0;
            float last = enemy.firingStarted;
            Vector3 firstLanding = Vector3.zero;
            World.WaitFor(() =>
            {
                // A new firingStarted value counts as a shot, and the first nonzero lastShellHit
                // is kept as the first landing.
                if (enemy.firingStarted != last) { shots++; last = enemy.firingStarted; }
                if (firstLanding == Vector3.zero) firstLanding = enemy.lastShellHit;
                return Hero.health < 100;
            }, 120f);
            // The hero was hit only after more than one shot, so the enemy fired again after
            // landing elsewhere.
            Assert.True(shots > 1);
            Assert.NotEqual(Vector3.zero, firstLanding);
        }

        /// <summary>
        /// Selects the private instance members of AIBase that the correction step reads and
        /// writes.
        /// </summary>
        static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Sets one firing correction: the tank's side, a target at z targetZ, and a last landing
        /// at (1, 0, hitZ), where hitZ 0 stands for no landing. It clears the other private state,
        /// runs firing once, and returns the new wanted angle.
        /// </summary>
        static float Correct(AIBase ai, bool sideA, float angle, bool decision, float hitZ, float targetZ)
        {
            var tank = ai.GetComponent<Tank>();
            tank.sideA = sideA;
            var target = new GameObject("target");
            target.transform.position = new Vector3(0, 0, targetZ);
            tank.lastShellHit = hitZ == 0f ? Vector3.zero : new Vector3(1, 0, hitZ);
            void Set(string f, object v) => typeof(AIBase).GetField(f, Private).SetValue(ai, v);
            Set("target_go", target);
            Set("wantedFiringAngle", angle);
            Set("firingDecision1", decision);
            Set("firing_phase1", false);
            Set("collidedWithTank", null);
            Set("ignoreLimits", false);
            typeof(AIBase).GetMethod("firing", Private).Invoke(ai, null);
            return (float)typeof(AIBase).GetField("wantedFiringAngle", Private).GetValue(ai);
        }

        [Fact]
        public void AiCorrectionBranches()
        {
            StartLevel();
            var ai = Enemy.GetComponent<AINormal>();
            // Each row gives side, start angle, decision flag, landing z, target z and the
            // expected range. For example, on side A a landing at 30 past a target at 20, with the
            // flag clear, lowers 310 into 305 to 309.
            Assert.InRange(Correct(ai, true, 310, false, 30, 20), 305, 309);
            Assert.InRange(Correct(ai, true, 310, true, 30, 20), 311, 315);
            // At 325 the angle moves down both for the flagged overshoot and for the unflagged
            // short landing, where 310 moved up in both cases.
            Assert.InRange(Correct(ai, true, 325, true, 30, 20), 320, 324);
            Assert.InRange(Correct(ai, true, 325, false, 10, 20), 320, 324);
            Assert.InRange(Correct(ai, true, 310, false, 10, 20), 311, 315);
            // Side B mirrors side A: the same short landing at z 10 now lowers 310 into 305 to
            // 309.
            Assert.InRange(Correct(ai, false, 310, false, 10, 20), 305, 309);
            Assert.InRange(Correct(ai, false, 310, false, 30, 20), 311, 315);
            // With no landing recorded, the angle stays exactly 310.
            Assert.Equal(310f, Correct(ai, true, 310, false, 0, 20));
            // Lowering from 271 stops at Tank.tubeDownLimit.
            Assert.Equal(Tank.tubeDownLimit, Correct(ai, true, 271, false, 30, 20));
        }

        [Fact]
        public void HeroShotDeadByTheEnemyShowsTheScorePostsItAndOffersTheHiscores()
        {
            Random.InitState(2);
            StartLevel();
            // The score is preset to 300 so the game-over screen, the server and the browser URL
            // all carry it.
            Gameplay.score = 300;
            Gameplay.ps.reset();
            Gameplay.ps.set(300);
            World.WaitFor(() => Gameplay.heroDied, 600f);
            Assert.True(Hero.health <= 0);
            Assert.True(Camera.main.GetComponent<DeathCam>().wasHit);
            World.WaitFor(() => World.Named("menu_gameover(Clone)") != null, 20f);
            Engine.Frame();
            Assert.Contains("text text_score: You final score is: 300", World.Screen);
            // The score reached the server as a guest entry.
            Assert.Contains(("Guest", 300), World.Server.Scores);
            World.Run("click btn_proceed");
            World.Run("click btn_yes");
            // Confirming the hiscores opens exactly one URL, the hiscore address followed by
            // Guest/300.
            Assert.Equal(new[] { GlobalCfg.hiscoreUrl + "Guest/300" }, World.Browsed);
            World.WaitFor(() => Engine.ActiveScene == "main menu", 3f);
            var saved = new ProfileData();
            Assert.True(saved.read("0"));
            // After the death the saved profile "0" is back at level 1 with score 0 and health
            // 100.
            Assert.Equal((1, 0, 100), (saved.level, saved.score, saved.health));
        }

        /// <summary>
        /// Maps an angle above 180 to its negative form, for example 357.5 to -2.5, so that small
        /// shakes in either direction read as small magnitudes.
        /// </summary>
        static float Signed(float angle) => angle > 180f ? angle - 360f : angle;

        [Fact]
        public void ShotHeroDeathCamShakesAboutTheViewItFoundAndRolls()
        {
            StartLevel();
            World.Run("key Sideline camera");
            World.WaitFor(() => CameraGameplay.mode == 3, 2f);
            Transform cam = Camera.main.transform;
            // The pitch found in the sideline view is the baseline that the shake is measured
            // against.
            float pitch = cam.eulerAngles.x, widestPitch = 0f, widestRoll = 0f;
            Drop(Hero.transform.position + Hero.transform.forward * 0.3f);
            Assert.True(Camera.main.GetComponent<DeathCam>().wasHit);
            for (int i = 0; i < 120; i++)
            {
                Engine.Frame();
                widestPitch = System.Math.Max(widestPitch, Mathf.Abs(Signed(cam.localEulerAngles.x - pitch)));
                widestRoll = System.Math.Max(widestRoll, Mathf.Abs(Signed(cam.localEulerAngles.z)));
            }
            // Over 120 frames the widest pitch swing and the widest roll each reach 2 to 3
            // degrees.
            Assert.InRange(widestPitch, 2f, 3f);
            Assert.InRange(widestRoll, 2f, 3f);
        }

        [Fact]
        public void HeroDrivenOffTheMapSinksAndTheGameIsOver()
        {
            StartLevel();
            WaitUntilReloaded();
            // Backing at full throttle drives the hero off the map. The death comes without a
            // shell hit, and the tank ends below -1 in height.
            World.Run("hold Tank Forward/Backward -1");
            World.WaitFor(() => Gameplay.heroDied, 20f);
            World.Run("release Tank Forward/Backward");
            Assert.False(Camera.main.GetComponent<DeathCam>().wasHit);
            Assert.True(Hero.transform.position.y < -1f);
            World.WaitFor(() => World.Named("menu_gameover(Clone)") != null, 15f);
            Engine.Frame();
            Assert.Contains("You final score is: 0", World.Screen);
            World.Run("click btn_proceed");
            World.WaitFor(() => Engine.ActiveScene == "main menu", 3f);
        }

        /// <summary>
        /// Horizontal length, ignoring height; for example (3, 5, 4) gives 5.
        /// </summary>
        static float Flat(Vector3 v) => new Vector3(v.x, 0, v.z).magnitude;

        /// <summary>Holds the turret keys until the turret points at the enemy.</summary>
        static void AimTurret(Tank enemy)
        {
            // Runs the aim loop twice with a 0.3 s pause between them, each pass holding the keys
            // for at most 600 frames.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < 600; i++)
                {
                    float want = Quaternion.LookRotation(enemy.transform.position - Hero.transform.position).eulerAngles.y;
                    // Wraps the yaw difference into -180 to 180. For example, want 10 with the
                    // turret at 350 gives -340, then 200, then 20, so the turret turns right by
                    // 20.
                    float d = ((want - Hero.top.transform.eulerAngles.y) % 360f + 540f) % 360f - 180f;
                    if (Mathf.Abs(d) < 0.5f) break;
                    World.Run(d > 0 ? "hold Turret Right/Left 1" : "hold Turret Right/Left -1");
                    Engine.Frame();
                }
                World.Run("release Turret Right/Left");
                World.Run("wait 0.3");
            }
        }

        /// <summary>A player's way to the enemy: aim, fire, watch where the shell lands, raise or lower the barrel.</summary>
        static void ShootUntilDestroyed(Tank enemy)
        {
            World.Run("hold Turret Up/Down 1");
            World.Run("wait 1.5");
            World.Run("release Turret Up/Down");
            // Fires at most 40 shots and stops as soon as the enemy is gone.
            for (int shot = 0; shot < 40 && enemy.gameObject.activeSelf; shot++)
            {
                WaitUntilReloaded();
                AimTurret(enemy);
                World.Run("key Fire");
                Engine.Frame();
                var shell = Engine.SceneObjects.Select(g => g.GetComponent<ProjectileRotated>())
                    .Single(p => p != null && p.gameObject.activeInHierarchy && p.tank == Hero);
                Vector3 landed = shell.transform.position;
                // Keeps the last position seen while the shell was still active as its landing
                // point.
                World.WaitFor(() => { if (shell.gameObject.activeSelf) landed = shell.transform.position; return !shell.gameObject.activeSelf; }, 6f);
                bool isShort = Flat(landed - Hero.transform.position) < Flat(enemy.transform.position - Hero.transform.position);
                // A short shot below 310, or a long shot at or above 310, holds Up; the other two
                // cases hold Down. Each correction lasts 0.25 s.
                if (isShort == Hero.tubeAngle < 310f) World.Run("hold Turret Up/Down 1");
                else World.Run("hold Turret Up/Down -1");
                World.Run("wait 0.25");
                World.Run("release Turret Up/Down");
            }
        }

        [Fact]
        public void OnlyEnemyDestroyedCompletesTheDemoMissionAndContinueShows()
        {
            StartLevel();
            ShootUntilDestroyed(Enemy);
            // No enemies remain, so the mission-completed handler is on the camera and the tank
            // controls are removed.
            Assert.Equal(0, Tank.totalEnemies);
            Assert.NotNull(Camera.main.GetComponent<MissionCompleted>());
            World.WaitFor(() => World.Named("menu_mission_completed(Clone)") != null, 7f);
            Assert.Contains("Congrats, you completed the demo level! :)", World.Screen);
            Assert.Null(Hero.GetComponent<TankControls>());
            World.Run("click btn_ok");
            World.WaitFor(() => Engine.ActiveScene == "main menu" && MenuMain.mm_instance != null, 3f);
            World.Run("wait 0.5");
            Assert.NotNull(World.Named("btn_continue"));
            // Continuing saves progress to level 2 with a score of 100, one wreck's worth.
            Assert.Equal(2, GlobalCfg.curProfile.level);
            Assert.Equal(100, GlobalCfg.curProfile.score);
        }

        [Fact]
        public void OnlyEnemySunkInTheWaterCompletesTheMission()
        {
            StartLevel();
            Tank enemy = Enemy;
            // Places the enemy at z 65 and height 1.2, then expects it to be removed within 5 s
            // and counted as the last enemy gone.
            enemy.transform.position = new Vector3(enemy.transform.position.x, 1.2f, 65f);
            World.WaitFor(() => !enemy.gameObject.activeSelf, 5f);
            Assert.Equal(0, Tank.totalEnemies);
            Assert.NotNull(Camera.main.GetComponent<MissionCompleted>());
        }
    }
}

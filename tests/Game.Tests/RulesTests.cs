/*
 * Checks rules the game's parts enforce on their own, each test starting in a fresh World. The
 * profile tests write a profile with ProfileData, then edit, truncate or omit the .pro file so
 * that read rejects it. The activity tests build a minimal scene with ActivityScene, whose pool
 * holds five activity objects. They queue moves made by Move through a GOActivityManagerSeq or a
 * GOActivityManagerTime and step frames. The fade tests provide a canvas prefab built by Canvas,
 * then watch Gameplay.FadeComplete and the alpha of its images.
 */
using System.IO;
using SYSALIN;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules the game's parts carry: profiles, counters, activities, fades.</summary>
    public class RulesTests : System.IDisposable
    {
        /// <summary>
        /// Fresh gives each test an empty data folder, so no profile slots are left over from other
        /// tests.
        /// </summary>
        public RulesTests() => World.Fresh();

        public void Dispose() => Assert.Empty(Engine.Errors);

        /// <summary>
        /// Profile slot idx is stored as idx.pro in the data folder.
        /// </summary>
        static string ProfilePath(string idx) => Path.Combine(Application.persistentDataPath, idx + ".pro");

        [Fact]
        public void ProfileWriteReadAndTamperCheck()
        {
            var p = new ProfileData { nick = "ana", email = "a@b.c", pass = "x", level = 3, score = 700, health = 40 };
            // Writing slot 1 also makes it the active profile, which the next assert checks.
            p.write(1);
            var q = new ProfileData();
            Assert.True(q.read("1"));
            Assert.Equal(("ana", 3, 700, 40), (q.nick, q.level, q.score, q.health));
            Assert.Equal("1", GlobalCfg.activeProfile);

            // Raising the score in the file without updating its stored hash makes read fail. The
            // Replace call depends on the XML element being written as <score>700<.
            File.WriteAllText(ProfilePath("1"), File.ReadAllText(ProfilePath("1")).Replace("<score>700<", "<score>99999<"));
            Assert.False(new ProfileData().read("1"));

            // A truncated XML file reads as false rather than throwing; an exception would fail
            // the test.
            File.WriteAllText(ProfilePath("1"), "<?xml version=\"1.0\"?>\n<ProfileData><nick>ana");
            Assert.False(new ProfileData().read("1"));

            // A missing slot also reads as false, and after these failed reads the active profile
            // is back to "0".
            Assert.False(new ProfileData().read("5"));
            Assert.Equal("0", GlobalCfg.activeProfile);
        }

        [Fact]
        public void SavegameHashesThePviCountersAndCatchesAMismatch()
        {
            // savegame writes to the active slot, here 2. The hash it stores comes from the
            // Gameplay counters pl, ps and ph, so a later read passes only while they agree with
            // the saved level, score and health.
            GlobalCfg.activeProfile = "2";
            Gameplay.pl.reset(); Gameplay.pl.set(4);
            Gameplay.ps.reset(); Gameplay.ps.set(300);
            Gameplay.ph.reset(); Gameplay.ph.set(80);
            var p = new ProfileData { level = 4, score = 300, health = 80 };
            p.savegame();
            Assert.True(new ProfileData().read("2"));

            // dodajJedan moves ps from 300 to 301 while p still holds 300, so the rewritten file
            // no longer passes read.
            Gameplay.ps.dodajJedan();
            p.savegame();
            Assert.False(new ProfileData().read("2"));
        }

        [Fact]
        public void PviComparesAsMissionCompletedDoes()
        {
            // uporedi_vrati(n) returns n while the counter holds n. After reset and one dodajJedan
            // it matches 1, after another 2, and asked with 3 it does not return 3. oduzmi(2) then
            // brings it back to 0.
            var pl = new Pvi();
            pl.reset(); pl.dodajJedan();
            Assert.Equal(1, pl.uporedi_vrati(1));
            pl.dodajJedan();
            Assert.Equal(2, pl.uporedi_vrati(2));
            Assert.NotEqual(3, pl.uporedi_vrati(3));
            pl.oduzmi(2);
            Assert.Equal(0, pl.uporedi_vrati(0));
            // Clone copies pl's state, so the copy also matches 0.
            var copy = new Pvi();
            copy.Clone(pl);
            Assert.Equal(0, copy.uporedi_vrati(0));
        }

        [Fact]
        public void ProfileLoadFollowsActivePro()
        {
            // With no active.pro, ProfileLoad returns false and falls back to slot "0" with the
            // Guest profile.
            Assert.False(GlobalCfg.ProfileLoad());
            Assert.Equal("0", GlobalCfg.activeProfile);
            Assert.Equal("Guest", GlobalCfg.curProfile.nick);

            new ProfileData { nick = "bo", level = 2 }.write(2);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "active.pro"), "2");
            // active.pro holds the slot number as text, and ProfileLoad loads that slot into
            // curProfile.
            Assert.True(GlobalCfg.ProfileLoad());
            Assert.Equal("2", GlobalCfg.activeProfile);
            Assert.Equal(("bo", 2), (GlobalCfg.curProfile.nick, GlobalCfg.curProfile.level));
        }

        /// <summary>
        /// The object that the current test's activities move; it is set when ActivityScene's scene
        /// loads and is shared because the tests do not run in parallel.
        /// </summary>
        static GameObject mover;

        /// <summary>Queues the activities as soon as the sequence is added, as a caller does.</summary>
        static void Sequence(params GOActivityData[] items)
        {
            // Items are added right after the component, in argument order, which is the order
            // they run in.
            var sequence = mover.AddComponent<GOActivityManagerSeq>();
            foreach (var d in items) sequence.Add(d);
        }

        /// <summary>A scene with an activity pool and one object to move.</summary>
        static void ActivityScene()
        {
            // Engine.Asset turns the factory into a prefab; the activity pool is filled with five
            // copies before GOActivity.Reset is called.
            var prefab = Engine.Asset(() => { var g = new GameObject("activity"); g.AddComponent<GOActivity>(); return g; });
            Engine.RegisterScene("t", () => mover = new GameObject("mover"));
            Engine.LoadScene("t");
            Pool.pools[Pool.ACTIVITIES_IDX] = new Pool(prefab, 5);
            GOActivity.Reset();
        }

        static GOActivityData Move(Vector3 offset, float seconds, float pause = 0f)
        {
            var d = new GOActivityData();
            // The duration is passed once per axis in setupPos's second vector, here the same for
            // all three axes.
            d.setupCommon(1, ENUM_ActivityType.Pos, pause, mover);
            d.setupPos(offset, new Vector3(seconds, seconds, seconds));
            return d;
        }

        [Fact]
        public void ActivityEasesToTheExactTargetAndReturnsToThePool()
        {
            ActivityScene();
            mover.transform.position = new Vector3(1, 2, 3);
            // From (1,2,3), the offset (10,0,-4) ends at (11,2,-1). Halfway through, x is between
            // 2 and 10, and one of the five pooled objects is in use.
            Sequence(Move(new Vector3(10, 0, -4), 1f));
            Engine.Run(0.5f);
            Assert.InRange(mover.transform.position.x, 2f, 10f);
            Assert.Equal(4, Pool.pools[Pool.ACTIVITIES_IDX].pool.Count);
            Engine.Run(0.6f);
            // Exact equality shows the move lands precisely on its target. The pooled object is
            // then returned and the sequence component has removed itself.
            Assert.Equal(new Vector3(11, 2, -1), mover.transform.position);
            Assert.Equal(5, Pool.pools[Pool.ACTIVITIES_IDX].pool.Count);
            Assert.True(mover.GetComponent<GOActivityManagerSeq>() == null);

            var absolute = Move(new Vector3(1, 2, 3), 1f);
            // With posIsOffset false the vector is an absolute target, so the mover goes from
            // (11,2,-1) back to (1,2,3).
            absolute.posIsOffset = false;
            Sequence(absolute);
            Engine.Run(0.5f);
            Assert.InRange(mover.transform.position.x, 2f, 10f);
            Engine.Run(0.6f);
            Assert.Equal(new Vector3(1, 2, 3), mover.transform.position);
        }

        [Fact]
        public void SequenceCountsEachPauseFromItsDequeue()
        {
            ActivityScene();
            // Both moves have a 0.5 s pause and a 0.2 s duration. The first starts about 0.5 s
            // after t0 and the second about 1.0 s, not 1.2 s. So each pause is counted from when
            // its item leaves the queue, not from the end of the previous move.
            Sequence(Move(new Vector3(0, 5, 0), 0.2f, 0.5f), Move(new Vector3(5, 0, 0), 0.2f, 0.5f));
            // One frame lets the sequence start before t0 is taken.
            Engine.Frame();
            float t0 = Time.time;
            World.WaitFor(() => mover.transform.position.y > 0f, 2f);
            Assert.InRange(Time.time - t0, 0.49f, 0.56f);
            World.WaitFor(() => mover.transform.position.x > 0f, 2f);
            Assert.InRange(Time.time - t0, 0.99f, 1.07f);
        }

        [Fact]
        public void TimeManagerLaunchesGroupsAtTheirMoments()
        {
            ActivityScene();
            var other = new GameObject("other");
            // Both 0.5 s entries launch at the same moment, including the one that moves another
            // object; the 1.0 s entry follows. Once all are done the manager destroys itself,
            // which the null check shows.
            var tm = mover.AddComponent<GOActivityManagerTime>();
            tm.Add(0.5f, Move(new Vector3(0, 1, 0), 0.1f));
            var d = new GOActivityData();
            d.setupCommon(2, ENUM_ActivityType.Pos, 0f, other);
            d.setupPos(new Vector3(0, 1, 0), new Vector3(0.1f, 0.1f, 0.1f));
            tm.Add(0.5f, d);
            tm.Add(1.0f, Move(new Vector3(3, 0, 0), 0.1f));
            Engine.Frame();
            float t0 = Time.time;
            World.WaitFor(() => mover.transform.position.y > 0f, 2f);
            Assert.True(other.transform.position.y > 0f);
            Assert.InRange(Time.time - t0, 0.49f, 0.54f);
            World.WaitFor(() => mover.transform.position.x > 0f, 2f);
            Assert.InRange(Time.time - t0, 0.99f, 1.04f);
            Engine.Run(0.2f);
            Assert.True(tm == null);
        }

        /// <summary>
        /// Builds a canvas prefab with the given number of black child images; Fade needs three and
        /// FadeBlack needs one.
        /// </summary>
        static GameObject Canvas(int images) => Engine.Asset(() =>
        {
            var g = new GameObject("canvas");
            g.AddComponent<Canvas>();
            for (int i = 0; i < images; i++)
            {
                var img = new GameObject("img" + i);
                img.transform.parent = g.transform;
                img.AddComponent<Image>().color = Color.black;
            }
            return g;
        });

        [Fact]
        public void FadeInThenOutReachesFadeComplete()
        {
            SceneLoader.prefab_preloadcanvas = Canvas(3);
            // fadeMode 0 fades in: the third image starts almost transparent and reaches full
            // alpha within a second, and then FadeComplete is set.
            Engine.RegisterScene("t", () => new GameObject("fader").AddComponent<Fade>().fadeMode = 0);
            Engine.LoadScene("t");
            Engine.Frame();
            // Starting a fade clears FadeComplete, which World.Fresh had set to true.
            Assert.False(Gameplay.FadeComplete);
            Assert.InRange(Fade.preloadImg3.color.a, 0f, 0.1f);
            World.WaitFor(() => Gameplay.FadeComplete, 1f);
            Assert.Equal(1f, Fade.preloadImg1.color.a);

            // OFF_DESTROY fades the images out and then destroys the preload canvas.
            World.Named("fader").AddComponent<Fade>().fadeMode = Fade.OFF_DESTROY;
            Engine.Frame();
            Assert.False(Gameplay.FadeComplete);
            World.WaitFor(() => Gameplay.FadeComplete, 1f);
            // One more frame lets the pending destroy take effect before the canvas is checked.
            Engine.Frame();
            Assert.True(SceneLoader.PreloadCanvasGO == null);
            Assert.Equal(0f, Fade.preloadImg2.color.a);
        }

        [Fact]
        public void FadeBlackFadesOutOnlyAfterFadeComplete()
        {
            SceneLoader.prefab_preloadcanvasblack = Canvas(1);
            Engine.RegisterScene("t", () => new GameObject("fader").AddComponent<FadeBlack>().fadeMode = 0);
            Engine.LoadScene("t");
            Engine.Frame();
            Assert.False(Gameplay.FadeComplete);
            World.WaitFor(() => Gameplay.FadeComplete, 1f);
            Assert.Equal(1f, FadeBlack.preloadImg1.color.a);

            Gameplay.FadeComplete = false;
            var fade = World.Named("fader").AddComponent<FadeBlack>();
            // FadeComplete is false, so fadeMode 1 waits and the image stays opaque for a full
            // second. Once the flag is set, the image reaches alpha 0 within half a second and the
            // component removes itself, while the canvas stays.
            fade.fadeMode = 1;
            Engine.Run(1f);
            Assert.Equal(1f, FadeBlack.preloadImg1.color.a);
            Gameplay.FadeComplete = true;
            Engine.Run(0.5f);
            Assert.Equal(0f, FadeBlack.preloadImg1.color.a);
            Assert.True(fade == null);
            Assert.False(SceneLoader.PreloadCanvasGO == null);
        }
    }
}

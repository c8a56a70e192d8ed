// The console host's scenes and prefabs: the engine's part of the game. Every object is a blank
// placeholder (no art, sounds or meshes) holding what the game's scripts look up.
using System;
using System.Collections.Generic;
using System.Reflection;
using SYSALIN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    public static class Scenes
    {
        /// <summary>
        /// Makes an object with the given tag ("Untagged" by default) and parents it when a parent
        /// is given; a null parent leaves it at the root.
        /// </summary>
        static GameObject Obj(string name, GameObject parent = null, string tag = "Untagged")
        {
            var g = new GameObject(name) { tag = tag };
            if (parent != null) g.transform.parent = parent.transform;
            return g;
        }

        static T Add<T>(GameObject g, string name) where T : Component
        {
            var child = Obj(name, g);
            // The child is already counted when the offset is taken, so children stack 30 units
            // apart downward: the first at y -30, the second at -60.
            child.transform.localPosition = new Vector3(0, -30 * g.transform.childCount, 0);
            return child.AddComponent<T>();
        }

        /// <summary>Gives every unset UI field of the script a child object named as the field.</summary>
        static T Menu<T>(GameObject g) where T : Component
        {
            var script = g.AddComponent<T>();
            // The fields are read after AddComponent, so values the script sets for itself are
            // seen and kept.
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields already holding a value and fields whose type is not a Component are
                // skipped, which leaves prefab fields for the caller to set.
                if (f.GetValue(script) != null || !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
                var c = Obj(f.Name, g);
                c.transform.localPosition = new Vector3(0, -30 * g.transform.childCount, 0);
                // Each field gets its own child object, placed like Add's children, holding a new
                // component of exactly the field's type.
                f.SetValue(script, c.AddComponent(f.FieldType));
            }
            return script;
        }

        /// <summary>Sets each of the script's fields named in the table.</summary>
        static void Wire(Component script, Dictionary<string, GameObject> prefabs)
        {
            // Each key must name a public instance field of the script's type; otherwise GetField
            // gives null and the loop throws. Every script wired from one table gets the same
            // prefab objects.
            foreach (var p in prefabs) script.GetType().GetField(p.Key).SetValue(script, p.Value);
        }

        static GameObject Canvas(string name)
        {
            var g = Obj(name);
            g.AddComponent<Canvas>();
            return g;
        }

        /// <summary>
        /// setup runs after Menu has filled the fields, so it can reach those children, as the
        /// profile change menu does with its dropdown.
        /// </summary>
        static GameObject MenuPrefab<T>(string name, Action<T> setup = null) where T : Component =>
            Engine.Asset(() =>
            {
                var g = Canvas(name);
                var script = Menu<T>(g);
                setup?.Invoke(script);
                return g;
            });

        /// <summary>
        /// The MainCamera tag lets Camera.main find this camera; each extra script type is added in
        /// the order given.
        /// </summary>
        static GameObject Camera(params Type[] scripts)
        {
            var cam = Obj("Main Camera", null, "MainCamera");
            cam.AddComponent<Camera>();
            foreach (var t in scripts) cam.AddComponent(t);
            return cam;
        }

        /// <summary>
        /// An effect prefab: a particle system with the given duration and looping, a sound source,
        /// the Prefab marker and the script T.
        /// </summary>
        static GameObject Effect<T>(string name, float duration, bool loop = false) where T : Component =>
            Engine.Asset(() =>
            {
                var g = Obj(name);
                var ps = g.AddComponent<ParticleSystem>();
                ps.duration = duration;
                ps.loop = loop;
                g.AddComponent<AudioSource>();
                g.AddComponent<Prefab>();
                g.AddComponent<T>();
                return g;
            });

        static GameObject TankPrefab(string name) => Engine.Asset(() =>
        {
            // The "tank" tag is what Program.Show filters on when it lists tanks.
            var g = Obj(name, null, "tank");
            g.transform.eulerAngles = new Vector3(270, 180, 0);
            g.AddComponent<Rigidbody>().mass = 1000f;
            g.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 1.4f);
            // Each tank gets twelve sound sources.
            for (int i = 0; i < 12; i++) g.AddComponent<AudioSource>();
            g.AddComponent<Prefab>();
            Obj("ps_dirt_right", g).AddComponent<ParticleSystem>().loop = true;
            Obj("ps_dirt_left", g).AddComponent<ParticleSystem>().loop = true;
            foreach (string side in new[] { "track_right", "track_left" })
            {
                var track = Obj(side, g);
                var anim = track.AddComponent<Animation>();
                // Both clips are one unit long, so their time wraps at 1 while they play.
                anim.AddClip("forward", 1f);
                anim.AddClip("backward", 1f);
                track.AddComponent<Track>();
            }
            // The turret chain runs tank_top (0.7 up local z), then tank_tube, then the fire
            // position, which sits 2.2 along the tube's y, is turned 270 about x and holds the
            // firing blast.
            var top = Obj("tank_top", g);
            top.transform.localPosition = new Vector3(0, 0, 0.7f);
            var tube = Obj("tank_tube", top);
            var fire = Obj("tank_shell_fire_position", tube);
            fire.transform.localPosition = new Vector3(0, 2.2f, 0);
            fire.transform.localEulerAngles = new Vector3(270, 0, 0);
            // The blast particle system is handed to Tank directly, since it sits four levels
            // below the tank.
            g.AddComponent<Tank>().ps_firing_blast = Obj("ps_firing_blast", fire).AddComponent<ParticleSystem>();
            return g;
        });

        static GameObject WreckPrefab(string name) => Engine.Asset(() =>
        {
            // A wreck has the same mass and box as a tank but is tagged "tank_broken", so Show
            // does not list it.
            var g = Obj(name, null, "tank_broken");
            g.AddComponent<Rigidbody>().mass = 1000f;
            g.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 1.4f);
            g.AddComponent<AudioSource>();
            g.AddComponent<Prefab>();
            g.AddComponent<TankBroken>();
            Obj("tank_tube_broken", Obj("tank_top_broken", g));
            return g;
        });

        static GameObject ImageCanvas(string name, int images) => Engine.Asset(() =>
        {
            var g = Canvas(name);
            for (int i = 0; i < images; i++)
            {
                var img = Obj("image" + i, g);
                img.AddComponent<Image>().color = Color.black;
                // Only the third image gets a RectTransform: preload_canvas (3 images) has one on
                // image2, and preload_canvas_black (1 image) has none.
                if (i == 2) img.AddComponent<RectTransform>();
            }
            return g;
        });

        static GameObject TextCanvas(string name, params string[] texts) => Engine.Asset(() =>
        {
            var g = Canvas(name);
            // Each name becomes a Text child, stacked by Add.
            foreach (string t in texts) Add<Text>(g, t);
            return g;
        });

        public static void Register()
        {
            var preloadCanvas = ImageCanvas("preload_canvas", 3);
            var preloadCanvasBlack = ImageCanvas("preload_canvas_black", 1);

            // Prefabs the main menu and the gameplay share, by the name of the field that holds them.
            var shared = new Dictionary<string, GameObject>
            {
                ["prefab_tank"] = TankPrefab("tank"),
                ["prefab_tank2"] = TankPrefab("tank2"),
                ["prefab_tank_broken"] = WreckPrefab("tank_broken"),
                ["prefab_tank_broken2"] = WreckPrefab("tank_broken2"),
                ["prefab_small_fire"] = Effect<Fire>("small_fire", 1f, true),
                ["prefab_fire"] = Effect<Fire>("fire", 1f, true),
                ["prefab_explosion_medium"] = Effect<Explosion>("explosion_medium", 1f),
                ["prefab_explosion_standard"] = Effect<Explosion>("explosion_standard", 1f),
                ["prefab_explosion_large"] = Effect<Explosion>("explosion_large", 1.5f),
                ["prefab_water_splash_tank"] = Effect<StandardPS>("water_splash_tank", 1f),
                ["prefab_water_splash_bullet"] = Effect<StandardPS>("water_splash_bullet", 1f),
                ["prefab_burst"] = Effect<StandardPS>("burst", 1f),
                ["prefab_dir_light"] = Engine.Asset(() => Obj("dir_light")),
                ["prefab_dummy_go_for_activity"] = Engine.Asset(() =>
                {
                    var g = Obj("activity");
                    g.AddComponent<GOActivity>();
                    return g;
                }),
                ["prefab_tank_shell"] = Engine.Asset(() =>
                {
                    var g = Obj("tank_shell");
                    // The shell is placed 100 units up.
                    g.transform.position = new Vector3(0f, 100f, 0f);
                    g.AddComponent<Rigidbody>().mass = 50f;
                    var sphere = g.AddComponent<SphereCollider>();
                    // A trigger sphere of radius 0.1, so the shell reports overlaps instead of
                    // colliding physically.
                    sphere.isTrigger = true;
                    sphere.radius = 0.1f;
                    g.AddComponent<AudioSource>();
                    g.AddComponent<Prefab>();
                    g.AddComponent<ProjectileRotated>();
                    return g;
                }),
                ["prefab_map_flat"] = Engine.Asset(() =>
                {
                    var g = Obj("map_flat", null, "terrain");
                    // The terrain spans 100 by 60 and is 6.5 high; its middle, (50, 0, 30), is
                    // IntroMM's mapCenter.
                    g.AddComponent<Terrain>().terrainData = new TerrainData { size = new Vector3(100f, 6.5f, 60f) };
                    g.AddComponent<TerrainCollider>();
                    return g;
                }),
                ["prefab_water_day"] = Engine.Asset(() =>
                {
                    var g = Obj("water_day", null, "water");
                    var box = g.AddComponent<BoxCollider>();
                    box.isTrigger = true;
                    // Centred 5 below its origin with a height of 10, the water box reaches from y
                    // -10 up to 0 and spans 300 by 260.
                    box.center = new Vector3(0f, -5f, 0f);
                    box.size = new Vector3(300f, 10f, 260f);
                    return g;
                }),
            };

            // The first scene holds a camera and an object with GlobalCfg and a SceneLoader aimed
            // at "main menu", given the two preload canvases.
            Engine.RegisterScene("start", () =>
            {
                Camera();
                var g = Obj("Startup");
                g.AddComponent<GlobalCfg>();
                var loader = g.AddComponent<SceneLoader>();
                loader.targetScene = "main menu";
                loader.pf_preloadcanvas = preloadCanvas;
                loader.pf_preloadcanvasblack = preloadCanvasBlack;
            });

            // Main menu.
            var logo = Engine.Asset(() =>
            {
                var g = Obj("logo");
                g.AddComponent<Pop>();
                return g;
            });
            var notification = MenuPrefab<MenuNotification>("menu_notification");
            var credits = MenuPrefab<MenuClose>("menu_credits");
            var instructions = MenuPrefab<MenuClose>("menu_instructions");
            var confirmation = MenuPrefab<MenuNewGameConfirmation>("menu_new_game_confirmation");
            var reconnect = TextCanvas("menu_reconnect", "text_reconnecting");
            var profileNew = MenuPrefab<MenuCreateNewProfile>("menu_profile_new");
            var profileChange = MenuPrefab<MenuChangeProfile>("menu_profile_change", m =>
            {
                // The change menu links to profileNew, and a "label" Text is put under the
                // dropdown that Menu created.
                m.prefab_menu_profile_new = profileNew;
                Add<Text>(m.dropdown_nick.gameObject, "label");
            });
            // The two profile menus point at each other, so the link back from profileNew is set
            // once profileChange exists.
            profileNew.GetComponent<MenuCreateNewProfile>().prefab_menu_profile_change = profileChange;

            Engine.RegisterScene("main menu", () =>
            {
                Camera(typeof(EnableCameraDepthInForward), typeof(hds));
                var g = Obj("GameplayMM");
                var mm = g.AddComponent<GameplayMM>();
                mm.introMusic = g.AddComponent<AudioSource>();
                // Both scenes wire the same shared table, so they use the same prefab objects.
                Wire(mm, shared);
                mm.prefab_logo = logo;

                var canvas = Canvas("Canvas");
                var menu = Menu<MenuMain>(canvas);
                // The verify payment button is deactivated in the main menu.
                menu.btn_verify_payment.gameObject.SetActive(false);
                menu.prefab_menu_credits = credits;
                menu.prefab_menu_instructions = instructions;
                menu.prefab_menu_new_game_confirmation = confirmation;
                menu.prefab_menu_notification = notification;
                menu.prefab_menu_profile_change = profileChange;
                menu.prefab_menu_reconnect = reconnect;

                // The menu's EventSystem also carries TabForUI; Program's click builds its event
                // data from EventSystem.current.
                var events = Obj("EventSystem");
                events.AddComponent<EventSystem>();
                events.AddComponent<TabForUI>();
            });

            // Gameplay.
            var hud = TextCanvas("greenhud", "text_score_level", "text_reload");
            var topLeftText = TextCanvas("toplefttext", "text");
            var openHiscore = MenuPrefab<MenuOpenHiscore>("menu_open_hiscore");
            var gameOver = MenuPrefab<MenuGameOver>("menu_gameover", m => m.prefab_menu_open_hiscore = openHiscore);
            var quit = MenuPrefab<MenuQuit>("menu_quit");
            // This menu is built by hand rather than through Menu: msg_text at y -30 and btn_ok at
            // -60.
            var missionCompleted = Engine.Asset(() =>
            {
                var g = Canvas("menu_mission_completed");
                Add<Text>(g, "msg_text");
                Add<Button>(g, "btn_ok");
                return g;
            });

            Engine.RegisterScene("gameplay", () =>
            {
                var cam = Camera(typeof(EnableCameraDepthInForward));
                // GetReady starts disabled.
                var ready = cam.AddComponent<GetReady>();
                ready.prefab_toplefttext = topLeftText;
                ready.enabled = false;

                var g = Obj("Gameplay");
                var gp = g.AddComponent<Gameplay>();
                // The gameplay object gets four sound sources.
                for (int i = 0; i < 4; i++) g.AddComponent<AudioSource>();
                gp.prefab_greenhud = hud;
                Wire(gp, shared);
                gp.pf_menu_quit = quit;
                gp.pf_menu_mission_completed = missionCompleted;
                gp.pf_menu_gameover = gameOver;

                // The gameplay scene's EventSystem has no TabForUI.
                Obj("EventSystem").AddComponent<EventSystem>();
            });
        }
    }
}

/*
 * Bootstraps a gameplay scene. Start fills the static object pools, registers prefabs with a
 * Preload and fades in. Update then waits through a few frames of preloading, builds the level,
 * fades out and hands control to camera, HUD and activity components, after which this component
 * removes itself. Static fields hold state that other components read and write during the level,
 * such as score, level number, hero references, map dimensions and level data. SaveGame and
 * SP_HeroDied copy score, level and health into the current profile and save it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using System.Text;

namespace SYSALIN {

public class Gameplay : MonoBehaviour 
{
	
		// -- Spremišta varijabli (settings / globals) --

		public static GameObject directHeroGO;
		public static Tank directHeroTank;
		public static bool heroDied = false;
		
		public static int gameMode = 1; // 0 - test, 1 - single player, 2 - multiplayer
		
		// Map

		public static Vector3 mapSize;
		/// <summary>
		/// These keep their default zero values until makeLevelSP assigns them together with
		/// mapSize for the current level.
		/// </summary>
		public static float mapCamMode4Y;
		public static Vector3 mapSizeReduction;
		public static float emissionSizeZ;
		
		// Gameplay events:
		
		public static bool FadeComplete = true;
		
		// LD
		public static bool levelDoRespawn = false;
		/// <summary>
		/// Set by makeLevelSP to the number of enemies above the three that spawn directly;
		/// levelCurNumOfRespawns is zeroed in ResetGlobals.
		/// </summary>
		public static int levelNumOfRespawns = 0;
		public static int levelCurNumOfRespawns = 0;
		/// <summary>
		/// Native entry point that writes its reply into retData; the caller converts the builder
		/// to a string afterwards.
		/// </summary>
		[DllImport ("cglib")] private static extern void CG_ld(string urlU_a, string urlU, StringBuilder retData);
		/// <summary>
		/// Preallocated output buffer for CG_ld; its Length is set to 0 before each call so it
		/// holds only the text that call writes.
		/// </summary>
		StringBuilder tmpsb = new StringBuilder(20000);

		// Prefabs:

		public GameObject prefab_dir_light;
		public GameObject prefab_greenhud;
		public GameObject prefab_dummy_go_for_activity;

		public GameObject prefab_tank;
		public GameObject prefab_tank2;
	 
		public GameObject prefab_tank_broken;
		public GameObject prefab_tank_broken2;

		public GameObject prefab_small_fire;
		public GameObject prefab_fire;
		
		public GameObject prefab_explosion_medium;
		public GameObject prefab_explosion_standard;
		public GameObject prefab_explosion_large;
		
		public GameObject prefab_water_splash_tank;
		public GameObject prefab_water_splash_bullet;
		
		public GameObject prefab_tank_shell;
		public GameObject prefab_burst;

		public GameObject prefab_map_flat;
		public GameObject prefab_map_rough;
		public GameObject prefab_map_flat_hill;
		public GameObject prefab_map_rough_hill;
		public GameObject prefab_map_flat_hills;
		public GameObject prefab_map_rough_hills;
		
		public GameObject prefab_water_day;
		
		public GameObject pf_menu_quit;
		public GameObject pf_menu_mission_completed;
		public GameObject pf_menu_gameover;
		
		// Obj
		
		public static GameObject prefab_menu_quit;
		/// <summary>
		/// Static copies of the pf_menu_ fields, filled in Start, so static code such as
		/// GameplayCommon can instantiate menus without a Gameplay instance.
		/// </summary>
		public static GameObject prefab_menu_mission_completed;
		public static GameObject prefab_menu_gameover;

		// Stanje izvodenja
		
		public bool phase1, phase2, phase3;
		
		// Audio
		
		private AudioSource audio_ready;
		/// <summary>
		/// Assigned in Start from this object's AudioSource components, in their component order.
		/// </summary>
		public static AudioSource audio_go;
		public static AudioSource audio_missioncompleted;
		public static AudioSource audio_gameover;

		// Misc
		
		public static int[] gvals = new int[]{241, 112, 361};
		public enum GVALS { HEALTH_STAT }
		//..
		public static GameObject greenHud;
		/// <summary>
		/// Taken from the greenHud prefab's Text children in Start: the first child Text is the
		/// score and level line, the second the reload line.
		/// </summary>
		public static Text scoreLevel_text, reload_text;
		public static Pvi ps = new Pvi();	// scores
		public static Pvi pl = new Pvi();	// lives
		public static Pvi ph = new Pvi();	// health

		public static int score = 0;
		public static int curLevel = 1;
		public static int health = 100;

		/// <summary>
		/// Snapshot of score taken in SP_HeroDied just before the score is zeroed; pps receives a
		/// clone of ps at the same moment.
		/// </summary>
		public static int PostScore;
		public static Pvi pps = new Pvi();	// hiscores
		/// <summary>
		/// Set to true only when the run that just ended scored above zero.
		/// </summary>
		public static bool AskToOpenHiscoreTable = false;

		// LD
		public static string data;
		/// <summary>
		/// Length declared in the reply header; the payload is accepted only when its actual length
		/// matches.
		/// </summary>
		public static int dataLen;
		public static string dataMD5;

		public static int LevelTotalEnemies = 0;
		/// <summary>
		/// One-based: index 0 is allocated but the parse loop fills indices 1 through N.
		/// </summary>
		public static int[] ld;
		
		// Help
		
		public static Vector3 tmpv3; 
		public static Quaternion tmpq;

		/// <summary>
		/// True from the end of Start until the final handoff step in Update.
		/// </summary>
		private bool preloadMode;
		public  Preload preload;
		
		/// <summary>
		/// Counts the extra frame waited after preloading finishes; being static, it keeps its
		/// value across scene loads.
		/// </summary>
		public static int preloadFrameCntr=0;
	
		/// <summary>
		/// Time.timeScale is reset because GameplayCommon sets it to 0 while the quit menu is open.
		/// </summary>
		void Start() 
		{
			// Parameteri
			Time.timeScale = 1;
			
			//..
			
			gameObject.AddComponent<Fade>().fadeMode = Fade.ON_START;
			// Publishes the inspector prefabs through static fields for code that has no Gameplay
			// reference.
			prefab_menu_quit = pf_menu_quit;
			prefab_menu_mission_completed = pf_menu_mission_completed;
			prefab_menu_gameover = pf_menu_gameover;
			//..
			greenHud = GameObject.Instantiate(prefab_greenhud);
			// Relies on child order inside the HUD prefab; swapping the two Text objects would
			// swap score and reload output.
			Text[] guiText_components=greenHud.GetComponentsInChildren<Text>();
			scoreLevel_text=guiText_components[0];
			reload_text = guiText_components[1];
			UpdateHUD();
			//..
			AudioSource[] temp;
			// Requires at least four AudioSource components on this object, in the order ready,
			// go, mission completed, game over; fewer throws an IndexOutOfRangeException.
			temp=GetComponents<AudioSource>();
			audio_ready = temp[0];
			audio_go = temp[1];
			audio_missioncompleted = temp[2];
			audio_gameover = temp[3];
			//..
			phase1 = phase2 = phase3 = false;
			
			// The activity pool uses the constructor without an index; GOActivityManagerSeq and
			// GOActivityManagerTime pop their helper objects from it.
			Pool.pools[Pool.ACTIVITIES_IDX] = new Pool(prefab_dummy_go_for_activity, 50);

			Pool.pools[Pool.FIRE_SMALL_IDX] = new Pool(Pool.FIRE_SMALL_IDX, prefab_small_fire, 12);
			Pool.pools[Pool.FIRE_IDX] = new Pool(Pool.FIRE_IDX, prefab_fire, 50);

			// The tank and broken-tank pools take their prefabs from the old or new model, chosen
			// by the GlobalCfg.useOldTank flag.
			if(GlobalCfg.useOldTank)
			{
				Pool.pools[Pool.TANK_IDX] = new Pool(Pool.TANK_IDX, prefab_tank, 12);
				Pool.pools[Pool.TANK_BROKEN_IDX] = new Pool(Pool.TANK_BROKEN_IDX, prefab_tank_broken, 50);
			}
			else
			{
				Pool.pools[Pool.TANK_IDX] = new Pool(Pool.TANK_IDX, prefab_tank2, 12);
				Pool.pools[Pool.TANK_BROKEN_IDX] = new Pool(Pool.TANK_BROKEN_IDX, prefab_tank_broken2, 50);
			}

			Pool.pools[Pool.EXPLOSION_MEDIUM_IDX] = new Pool(Pool.EXPLOSION_MEDIUM_IDX, prefab_explosion_medium, 12);
			Pool.pools[Pool.EXPLOSION_STANDARD_IDX] = new Pool(Pool.EXPLOSION_STANDARD_IDX, prefab_explosion_standard, 12);
			Pool.pools[Pool.EXPLOSIONS_LARGE_IDX] = new Pool(Pool.EXPLOSIONS_LARGE_IDX, prefab_explosion_large, 12);

			Pool.pools[Pool.TANK_SHELL_IDX] = new Pool(Pool.TANK_SHELL_IDX, prefab_tank_shell, 12);

			Pool.pools[Pool.WATER_SPLASHES_TANKS_IDX] = new Pool(Pool.WATER_SPLASHES_TANKS_IDX, prefab_water_splash_tank, 12);
			Pool.pools[Pool.WATER_SPLASHES_BULLETS_IDX] = new Pool(Pool.WATER_SPLASHES_BULLETS_IDX, prefab_water_splash_bullet, 12);

			Pool.pools[Pool.BURST_IDX] = new Pool(Pool.BURST_IDX, prefab_burst, 6);

			//..

			preload = new Preload();
			preload.add(prefab_tank);
			preload.add(prefab_tank_broken);
			preload.add(prefab_small_fire);
			preload.add(prefab_fire);
			preload.add(prefab_explosion_standard);
			preload.add(prefab_explosion_medium);
			preload.add(prefab_explosion_large);
			preload.add(prefab_tank_shell);
			preload.add(prefab_water_splash_tank);
			preload.add(prefab_water_splash_bullet);
			preload.add(prefab_burst);

			switch(curLevel) 
			{
				case 1:
					break;
			}				
			//..
			
			preload.setup();
			// From here Update drives the loading sequence.
			preloadMode = true;
		}

		/// <summary>
		/// Runs a frame-by-frame state machine: frames one and two only set phase1 and phase2,
		/// preload.update() then runs each frame until it returns false, one extra frame follows,
		/// then the level is built and faded, and the handoff waits for FadeComplete.
		/// </summary>
		void Update() 
		{
			if(preloadMode)
			{
				if(!phase1)
					phase1 = true;
				else if(!phase2)
					phase2 = true;
				else if(!preload.update())
				{
					// With preloadFrameCntr at 0 this adds exactly one frame of delay before
					// building the level.
					if(preloadFrameCntr < 1)
					{
						preloadFrameCntr++;
					}
					else
					{
						if(!phase3)
						{
							// Globals are reset before MakeLevel so spawning starts from cleared
							// activity, camera and AI state.
							ResetGlobals();
							InitializeDirects();
							MakeLevel();
							
							// The fade is added only after the level exists; the next branch waits
							// until FadeComplete becomes true.
							Fade fd = gameObject.AddComponent<Fade>();
							fd.fadeMode = Fade.OFF_DESTROY;

							phase3 = true;
						}
						else if(phase3 && FadeComplete)
						{
							Camera.main.gameObject.AddComponent<CameraGameplayControls>();
							preloadMode = false;
							// Destroy takes effect at the end of the frame, so the component setup
							// below still runs in this call.
							Destroy(this);
							
							Camera.main.gameObject.AddComponent<GameplayCommon>();
							
							if(!Application.isEditor)
								Cursor.visible = false;
							
							Camera.main.gameObject.AddComponent<GOActivityManagerSeq>();
							
							// GetReady reads Gameplay.directHeroGO in its Start, so it is enabled
							// only after the level has spawned the hero.
							Camera.main.gameObject.GetComponent<GetReady>().enabled = true;
							audio_ready.Play();
						}
						
					}
				}
			}
		}
		
		/// <summary>
		/// Resets score to 0 and level to 1, resets ps, and resets pl before calling pl.dodajJedan
		/// on it.
		/// </summary>
		void StartNewGame()
		{
			score = 0;
			curLevel = 1;
			pl.reset();
			pl.dodajJedan();
			ps.reset();
		}

		void ResetGlobals()
		{
			GOActivity.Reset();
			CameraGameplay.Reset();
			AIBase.Reset();

			levelCurNumOfRespawns = 0;
		}

		void InitializeDirects()
		{
		}

		/// <summary>
		/// Needs scoreLevel_text from Start; with score 120 and level 3 it shows two lines, "Score:
		/// 120" and "Level: 3".
		/// </summary>
		public static void UpdateHUD()
		{
			scoreLevel_text.text = "Score: " + score + "\nLevel: " + curLevel;
		}

		/// <summary>
		/// gameMode 0 builds nothing and 1 builds single player; every other value takes the
		/// multiplayer branch.
		/// </summary>
		void MakeLevel()
		{
			if(gameMode == 0) // Test
			{
			}
			else if(gameMode == 1) // SP
			{
				makeLevelSP();
			}
			else // MP
			{
				makeLevelMP();
			}

			AudioListener.volume = 1.0f;
		}

		void makeLevelMP()
		{
		}

		/// <summary>
		/// Places light, water and terrain for the current level, then decides how many enemies
		/// spawn now and how many respawn later, and finally starts spawning through Tank.
		/// </summary>
		void makeLevelSP()
		{
			levelNumOfRespawns = 0;
			levelDoRespawn = false;

			LevelTotalEnemies = 0;

			GameObject tmpgo;
			Terrain tmpt;
			
			//// Svjetlo

			GameObject.Instantiate(prefab_dir_light);

			//// Svašta
			
			switch(curLevel)
			{
				case 1:

					// Level 1 uses a fixed single enemy and never reads downloaded level data.
					LevelTotalEnemies = 1;

						// mape manje težine

						tmpgo = GameObject.Instantiate(prefab_water_day);
						tmpgo.transform.position = new Vector3(50f, 0f, 30f);

						tmpgo = GameObject.Instantiate(prefab_map_flat);
						tmpgo.transform.position = new Vector3(0f, -6f, 0f);
						tmpt = tmpgo.GetComponent<Terrain>();
						
						// Map dimensions come from the terrain asset of the instantiated prefab,
						// not from constants.
						Gameplay.mapSize = tmpt.terrainData.size;
						Gameplay.mapCamMode4Y = 15f;
						Gameplay.mapSizeReduction = new Vector3(15f, 0f, 9.5f);
						Gameplay.emissionSizeZ = 5.5f;
					
					break;
					
				default:
						
						// mape manje težine

						tmpgo = GameObject.Instantiate(prefab_water_day);
						tmpgo.transform.position = new Vector3(50f, 0f, 30f);

						tmpgo = GameObject.Instantiate(prefab_map_flat);
						tmpgo.transform.position = new Vector3(0f, -6f, 0f);
						tmpt = tmpgo.GetComponent<Terrain>();
						
						Gameplay.mapSize = tmpt.terrainData.size;
						Gameplay.mapCamMode4Y = 15f;
						Gameplay.mapSizeReduction = new Vector3(15f, 0f, 9.5f);
						Gameplay.emissionSizeZ = 5.5f;

					if(GlobalCfg.Status.Equals("3"))
					{
						//// Učitavaj with caution !

							if(Gameplay.data == null || Gameplay.data.Trim().Length == 0)
							{
								tmpsb.Length = 0;
								CG_ld(GlobalCfg.ldAnnounceUrl, GlobalCfg.ldUrl + "/1/" + GlobalCfg.GameSerialMD5, tmpsb);
								
								Gameplay.data = tmpsb.ToString();

								// A reply of "-1" or only whitespace is left in data unparsed, and
								// ld stays unset.
								if(!Gameplay.data.Equals("-1") && Gameplay.data.Trim().Length > 0)
								{
									// Prihvaćam novi stil komunikacije !

               						String[] lines = Gameplay.data.Split('|');

               						Int32.TryParse(lines[0], out Gameplay.dataLen);
									Gameplay.dataMD5 = lines[1];
									Gameplay.data = lines[2];
               
                    				if(GlobalCfg.Status.Equals("3") 
										&& Gameplay.data.Length > 0 && Gameplay.data.Length == Gameplay.dataLen
										&& Gameplay.dataMD5.Equals(MD5.md5(Gameplay.data)))
               						{
										// Učitaj ga u varijablu Gameplay.ld (on array)
				
										lines = Gameplay.data.Split(',');
										int tval;
								
										int len = lines.Length;
										// Sized one larger than the entry count so entries can be
										// stored from index 1.
										Gameplay.ld = new int[len+1]; // 1..N
					
										// Each entry is split on ':' and only the part after it is
										// kept; "a:5,b:8" gives ld[1]=5 and ld[2]=8.
										for(int i=1; i<=len; i++)
										{
											String[] res = lines[i-1].Split(':');
									
											// When the text is not a number, TryParse leaves tval
											// at 0, so that entry is stored as 0.
											Int32.TryParse(res[1], out tval);
									
											Gameplay.ld[i] = tval;
										}
               				    	}
								}
							}
					}	

			// Sad se može saznati:
			// - koliko treba stvoriti neprijatelja
			// - koliko male/velike mape ima, tj. mapa.size

			if(GlobalCfg.Status.Equals("3"))
			{
				// The length and MD5 checks run again on whatever data now holds, including a
				// payload cached from an earlier level.
				if(Gameplay.data.Length > 0 && Gameplay.data.Length == Gameplay.dataLen
					&& Gameplay.dataMD5.Equals(MD5.md5(Gameplay.data)))
				{
					// (1) Ukupan broj neprijatelja

					if(Gameplay.curLevel < 11)
						LevelTotalEnemies = Gameplay.ld[Gameplay.curLevel - 1];
					else
						LevelTotalEnemies = Gameplay.ld[10];
					
					// (2) Izracunaj iznosi li ukupni broj prijatelja vise od 3 - u tom slucaju šalji nove

					if(LevelTotalEnemies > 3)
					{
						// With 7 enemies in the data, 3 spawn now and levelNumOfRespawns becomes
						// 4.
						Gameplay.levelDoRespawn = true;
						Gameplay.levelNumOfRespawns = LevelTotalEnemies - 3;

						LevelTotalEnemies = 3; // Za potrebe NAPRAVI SPAWN
					}
				}
			}
					// This break ends the default case; the Status check above is part of it.
					break;
			}			
			
			//// Ukupan broj neprijatelja može se odrediti odavde:
			
			Tank.totalEnemies = LevelTotalEnemies; // spawn
			
			//// Inicijaliziraj; zadnja naredba u ovoj funkciji
			
			Tank.cg = Camera.main.gameObject.AddComponent<CameraGameplay>();
			// Tank.cg and Tank.totalEnemies must be set before SpawnInit runs.
			Tank.SpawnInit();
		}

		/// <summary>
		/// Health is taken from the hero tank when one exists; otherwise the last stored static
		/// health is saved.
		/// </summary>
		public static void SaveGame()
		{
			GlobalCfg.curProfile.score = score;
			GlobalCfg.curProfile.level = curLevel;
			if(directHeroTank != null) health = directHeroTank.health;
			GlobalCfg.curProfile.health = health;
			
			GlobalCfg.curProfile.savegame();
		}
		
		/// <summary>
		/// Keeps the score and score counter for the high-score screen, then resets score, level,
		/// health, lives, score and health counters, and saves the reset values to the profile.
		/// </summary>
		public static void SP_HeroDied()
		{
			PostScore = score;
			pps.Clone(ps);
			
			if(score > 0)
				AskToOpenHiscoreTable = true;
			else
				AskToOpenHiscoreTable = false;
				
			score = 0;
			curLevel = 1;
			health = 100;
			pl.reset(); pl.dodajJedan();
			ps.reset();
			ph.reset(); ph.set(gvals[0]-141);
			
			GlobalCfg.curProfile.score = score;
			GlobalCfg.curProfile.level = curLevel;
			GlobalCfg.curProfile.health = health;
			
			GlobalCfg.curProfile.savegame();
		}
}

}

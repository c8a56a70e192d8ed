/*
 * Runs the main-menu backdrop scene, using the same loading flow as Gameplay. Start fills the
 * pools and the Preload, and Update waits two frames, then the preload, then one more frame. It
 * then builds the scene, fades, and waits for FadeComplete before placing the camera and removing
 * itself. MakeLevel sets out two rows of three tanks facing each other and queues a timed sequence
 * of IntroMM calls on a GOActivityManagerTime added to the main camera. Static fields expose the
 * camera, the intro music, the logo prefab and the six tanks to other code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace SYSALIN {
        
public class GameplayMM : MonoBehaviour 
{
	public static Camera mainCam;
	public static Transform mainCamTransform;
	public static GameObject prefab_logo_static;

	// Prefabs:

	public GameObject prefab_dir_light;
	public GameObject prefab_dummy_go_for_activity;

	public GameObject prefab_tank;
	public GameObject prefab_tank2;
	/// <summary>
	/// Pool slot for the second tank model, so both models can be popped independently; the pool
	/// itself is built with Pool.TANK_IDX as its own index.
	/// </summary>
	public const int TANKS2_IDX = 40;
	 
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
		
	public GameObject prefab_water_day;
	public GameObject prefab_logo;
	
	public AudioSource introMusic;
	/// <summary>
	/// Static copies filled in Start so code without a GameplayMM reference can reach the music and
	/// logo.
	/// </summary>
	public static AudioSource introMusicStatic;

	// Preloader fields
		
	private bool preloadMode;
	public  Preload preload;
	/// <summary>
	/// Static, so it keeps its value across scene loads.
	/// </summary>
	public static int preloadFrameCntr = 0;

	// Stanje izvodenja
	
	public bool phase1, phase2, phase3;

	// Misc

	public static bool FadeComplete = true;
	
	// "Pod-klase" (ispali)
	
	public static GameObject left_tank1_GO; public static Tank left_tank1;
	public static GameObject left_tank2_GO; public static Tank left_tank2;
	public static GameObject left_tank3_GO; public static Tank left_tank3;
	
	public static GameObject right_tank1_GO; public static Tank right_tank1;
	public static GameObject right_tank2_GO; public static Tank right_tank2;
	public static GameObject right_tank3_GO; public static Tank right_tank3;
	
	void Start() 
	{
		//..
		
		gameObject.AddComponent<Fade>().fadeMode = Fade.ON_START;
		
		introMusicStatic = introMusic;
		prefab_logo_static = prefab_logo;
		
		IntroMM.Init();
		
		// CameraGameplay.mainCam and mainCam end up referring to the same camera.
		mainCam = CameraGameplay.mainCam = Camera.main;
		mainCamTransform = mainCam.transform;
		//..

		Pool.pools[Pool.ACTIVITIES_IDX] = new Pool(prefab_dummy_go_for_activity, 50);

		Pool.pools[Pool.FIRE_SMALL_IDX] = new Pool(Pool.FIRE_SMALL_IDX, prefab_small_fire, 12);
		Pool.pools[Pool.FIRE_IDX] = new Pool(Pool.FIRE_IDX, prefab_fire, 50);

		Pool.pools[Pool.TANK_IDX] = new Pool(Pool.TANK_IDX, prefab_tank, 12);
		Pool.pools[Pool.TANK_BROKEN_IDX] = new Pool(Pool.TANK_BROKEN_IDX, prefab_tank_broken, 50);

		// Slot TANKS2_IDX holds the second model next to the first model's pool.
		Pool.pools[TANKS2_IDX] = new Pool(Pool.TANK_IDX, prefab_tank2, 12);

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
		//..
			
		phase1 = phase2 = phase3 = false;
		
		preload.setup();
		preloadMode = true;
	}

	/// <summary>
	/// Same frame sequence as Gameplay.Update: two flag frames, the preload frames, one extra
	/// frame, then scene build, then waiting for the fade.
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
				if(preloadFrameCntr < 1)
					preloadFrameCntr++;
				else
				{
					if(!phase3)
					{
						// Here the fade is added before MakeLevel, in the same frame, so the scene
						// is built while the fade begins.
						Fade fd = gameObject.AddComponent<Fade>();
						fd.fadeMode = Fade.OFF_DESTROY;
						
						MakeLevel();
						
						phase3 = true;
					}
					else if(phase3 && FadeComplete)
					{
						preloadMode = false;
						// Destroy is deferred to the end of the frame, so the cursor and camera
						// setup below still runs.
						Destroy(this);

						Cursor.visible = true;

						// Final camera pose for the menu backdrop, set only after the fade has
						// completed.
						mainCamTransform.position = new Vector3(88.0f, 5.0f, 30.0f);
						mainCamTransform.eulerAngles = new Vector3(45.0f, 270.0f, 0.0f);
					}
					
				}
			}
		}
	}
		
	/// <summary>
	/// Builds the backdrop and schedules the intro sequence.
	/// </summary>
	void MakeLevel()
	{
			GameObject tmpgo;
			
			//// Svjetlo

			GameObject.Instantiate(prefab_dir_light);

			//// Okolina
			
						tmpgo = GameObject.Instantiate(prefab_water_day);
						tmpgo.transform.position = new Vector3(50f, 0f, 30f);
						
						tmpgo = GameObject.Instantiate(prefab_map_flat);
						tmpgo.transform.position = new Vector3(0f, -6f, 0f);

			////
			
			GOActivityData.ResetCounter();

			// Spawn 3 heroja

			left_tank1_GO = Pool.pools[Pool.TANK_IDX].pool.Pop() as GameObject;
			// Each tank is popped, initialised with init(false) and positioned before SetActive,
			// so it is set up before activation.
			left_tank1 = left_tank1_GO.GetComponent<Tank>();
			left_tank1.init(false);
			left_tank1_GO.transform.position = new Vector3(50.0f, 1.2f, 12.0f);
			left_tank1_GO.SetActive(true);

			// Left and right rows alternate between the two tank pools, giving each row both
			// models.
			left_tank2_GO = Pool.pools[TANKS2_IDX].pool.Pop() as GameObject;
			left_tank2 = left_tank2_GO.GetComponent<Tank>();
			left_tank2.init(false);
			left_tank2_GO.transform.position = new Vector3(45.0f, 1.2f, 13.0f);
			left_tank2_GO.SetActive(true);

			left_tank3_GO = Pool.pools[Pool.TANK_IDX].pool.Pop() as GameObject;
			left_tank3 = left_tank3_GO.GetComponent<Tank>();
			left_tank3.init(false);
			left_tank3_GO.transform.position = new Vector3(40.0f, 1.2f, 12.0f);
			left_tank3_GO.SetActive(true);

			// Druge strane

			right_tank1_GO = Pool.pools[TANKS2_IDX].pool.Pop() as GameObject;
			right_tank1 = right_tank1_GO.GetComponent<Tank>();
			right_tank1.init(false);
			right_tank1_GO.transform.position = new Vector3(50.0f, 1.2f, 46.0f);
			// Only the right row gets an explicit rotation, applied before activation.
			right_tank1_GO.transform.eulerAngles = new Vector3(270.0f, 0.0f, 0.0f);
			right_tank1_GO.SetActive(true);

			right_tank2_GO = Pool.pools[Pool.TANK_IDX].pool.Pop() as GameObject;
			right_tank2 = right_tank2_GO.GetComponent<Tank>();
			right_tank2.init(false);
			right_tank2_GO.transform.position = new Vector3(45.0f, 1.2f, 47.0f);
			right_tank2_GO.transform.eulerAngles = new Vector3(270.0f, 0.0f, 0.0f);
			right_tank2_GO.SetActive(true);

			right_tank3_GO = Pool.pools[TANKS2_IDX].pool.Pop() as GameObject;
			right_tank3 = right_tank3_GO.GetComponent<Tank>();
			right_tank3.init(false);
			right_tank3_GO.transform.position = new Vector3(40.0f, 1.2f, 46.0f);
			right_tank3_GO.transform.eulerAngles = new Vector3(270.0f, 0.0f, 0.0f);
			right_tank3_GO.SetActive(true);
	
	
			IntroMM.Init();

			// Moments given to Add are seconds after this manager's Start, because its Update
			// compares Time.time - startTime with each moment. They must be added in rising order:
			// only a change of moment opens a new group.
			GOActivityManagerTime ostm = Camera.main.gameObject.AddComponent<GOActivityManagerTime>();

			GOActivityData ost = new GOActivityData();
			ost.setupCommon(1, ENUM_ActivityType.FuncCall, 0.0f, Camera.main.gameObject);
			ost.setupFuncCall(new ActivityDelegate(IntroMM.CamGlide), 7.5f);
			// The first group has moment 0, so it runs on the manager's first Update.
			ostm.Add(0.0f, ost);

			ost = new GOActivityData();
			ost.setupCommon(1, ENUM_ActivityType.FuncCall, 0.0f, Camera.main.gameObject);
			ost.setupFuncCall(new ActivityDelegate(IntroMM.CamGlideLeftTanks), 8.5f);
			// The first three starts match the previous start plus the previous setupFuncCall
			// value: 0+7.5=7.5, 7.5+8.5=16, 16+12=28.
			ostm.Add(7.5f, ost);
			
			ost = new GOActivityData();
			ost.setupCommon(1, ENUM_ActivityType.FuncCall, 0.0f, Camera.main.gameObject);
			ost.setupFuncCall(new ActivityDelegate(IntroMM.CamGlideRightTanks), 12.0f);
			ostm.Add(16.0f, ost);
			
			ost = new GOActivityData();
			ost.setupCommon(1, ENUM_ActivityType.FuncCall, 0.0f, Camera.main.gameObject);
			ost.setupFuncCall(new ActivityDelegate(IntroMM.ShellsCollide), 9.0f);
			ostm.Add(28.0f, ost);

			ost = new GOActivityData();
			ost.setupCommon(1, ENUM_ActivityType.FuncCall, 0.0f, Camera.main.gameObject);
			ost.setupFuncCall(new ActivityDelegate(IntroMM.Infinite), 0.0f);
			// The last scheduled call runs at moment 38.
			ostm.Add(38.0f, ost);
	}
}

}

/*
 * Drives one tank: it moves the hull and the turret top and tube, fires shells on a reload timer,
 * plays the matching sounds and dirt effects, and handles explosion, drowning, respawn and return
 * to the object pool. The static methods build a round: SpawnInit clears the spawn table and, in
 * game mode 1, placeSP pops the hero and the enemies from the pool and calls initialSpawn on each,
 * which calls init. Each frame, Update reads the go_* input flags, set by TankControls for the
 * hero or by AINormal for an enemy, and turns them into speeds and angles. FixedUpdate applies
 * speed and turnSpeed to the Rigidbody and watches height for landing and water. Every death path
 * (explode, or sinking in FixedUpdate) meets in died, which calls respawn before backToPool.
 */
using UnityEngine;

namespace SYSALIN {
  public class Tank : MonoBehaviour {
    // Temporary variables used in the pipeline functions.
    public static GameObject tmp_go;
    public static Tank    tmpt;
    /// <summary>
    /// Per-instance scratch vectors; respawn also fills them on the dying tank before using the
    /// result for the new one.
    /// </summary>
    private Vector3 tmpv3;
    private Vector3 tmpv3_2;
    private TankBroken tmp_tb;
    private GameObject top_broken;
    private GameObject tube_broken;
    /// <summary>
    /// Read only when the hero fires, for the screen shake, so it has to be assigned before the
    /// player's first shot.
    /// </summary>
    public static CameraGameplay cg;
    
    /// <summary>
    /// Count of enemies still owed to the round: died lowers it for each enemy, respawn raises it
    /// again when a replacement is spawned, and respawn treats zero as mission complete.
    /// </summary>
    public static int totalEnemies;
    
    // Tank can be either player of an AI. If true is a player.
    public bool player;
    
    // Important:
    // sideA==true  -> Player or Enemy starts son A side & Target on B side.
    // sideA==false -> Player or Enemy starts son B side & Target on A side.
    public bool sideA;
    /// <summary>
    /// Start rotations for the two sides; they differ only in y, by 180 degrees, so the two sides
    /// face each other.
    /// </summary>
    private Vector3 eulerSideA = new Vector3(270, 180, 0);
    private Vector3 eulerSideB = new Vector3(270,   0, 0);
    
    // Tank's V3 for Awake().
    // { Rigidbody, Top, Tube }
    public Rigidbody rb;  // Rigidbody.
    
    public GameObject top;
    private GameObject tube;
    
    /// <summary>
    /// Filled in Awake; an empty array marks a pooled object without tracks, and Update then does
    /// nothing.
    /// </summary>
    private Track[] tracks;
    
    /// <summary>
    /// init sets this to 100, and placeSP then overwrites the hero's value with Gameplay.health.
    /// </summary>
    public int health;
    public GameObject small_fire;
    public ParticleSystem ps_small_fire;
    public ParticleSystem ps_firing_blast;
    /// <summary>
    /// Worked out on each shot from tubeAngle; see the firing branch in Update.
    /// </summary>
    private float shellForce;
    
    // Tank stats.
    public float maxSpeed = 1.5f;
    /// <summary>
    /// accel raises speed and track speeds by 2 per second, so speed reaches maxSpeed (1.5) in 0.75
    /// s; decel brings it back down by 3 per second.
    /// </summary>
    private float accel = 2f;
    private float decel = 3f;
    
    // Tanks tracks' Vars.
    public Track track_left;
    /// <summary>
    /// Each track keeps its own speed and a direction of 1, -1 or 0; the direction is passed to
    /// Track.setSpeed only when it changes, while the speed is sent every frame at the end of
    /// Update.
    /// </summary>
    private float tl_speed;
    private int   tl_movDir;
    
    public Track track_right;
    private float tr_speed;
    private int   tr_movDir;
    
    /// <summary>
    /// Signed hull speed: positive means forward and negative backward. FixedUpdate moves the
    /// Rigidbody by it each physics step.
    /// </summary>
    public float speed;
    public int   movDir;
    public float turnSpeed;
    
    /// <summary>
    /// Turn rates are in degrees per second: 25 per second of acceleration reaches the 30 cap in
    /// 1.2 s, and braking at 100 per second stops a full-speed turn in 0.3 s (the top and tube
    /// brake at twice that rate).
    /// </summary>
    private float maxTurnSpeed = 30f;
    private float turnAccel = 25f;
    private float turnDecel = 100f;
    public int tankTurnDir;
    
    // The Top Var.
    private float topTurnSpeed;
    /// <summary>
    /// Signed turret yaw in degrees, kept within plus or minus topLimit, and turned into Euler
    /// angles at the end of Update.
    /// </summary>
    private float topAngle;
    private Vector3 top_v3;
    
    /// <summary>
    /// With a limit of 90 the top can swing a quarter turn to either side of its centre.
    /// </summary>
    private float topLimit = 90f;
    public int topTurnDir;
    /*
      This was an issue, when the top was on the right side it would fire it's sghell the oppisite way. Not using the 
      top's forward, but the white arrow's forward instead.
      */
    private GameObject tank_shell_fire_position;

    // Timer for the Reload, firing.
    public bool go_fire;
    /// <summary>
    /// Set false by init and by each shot; Update sets it true again 5 s after firingStarted.
    /// </summary>
    private bool firing_enabled;
    public Vector3 lastShellHit;
    public bool shell_landed;
    
    // Adding a delay for when fired.
    public float firingStarted;

    // Tanks' Top.
    public bool go_left;
    public bool go_right;
    public bool go_up;
    public bool go_down;
    
    public bool go_top_left;
    public bool go_top_right;
    
    // Tank' Tube.
    private float tubeTurnSpeed;
    public int tubeTurnDir;
    
    // fd values (Degree angle: points to the left from the horizontal). 
    public float tubeAngle;
    /// <summary>
    /// Only x changes per frame (it copies tubeAngle); y and z keep the values init set.
    /// </summary>
    private Vector3 tube_v3;
    
    public bool go_tube_up;
    public bool go_tube_down;
    
    // The Tank's Audio.
    private AudioSource[] all_audio;
    
    private AudioSource tank_idle;        // 0
    private AudioSource tank_moving;      // 1
    
    // Top Turning
    private AudioSource top_start;        // 2
    private AudioSource top_turning;      // 3
    private AudioSource top_stop;         // 4
    
    // Tube Turning
    private AudioSource tube_start;       // 5
    private AudioSource tube_turning;     // 6
    private AudioSource tube_stop;        // 7
    
    // Tank specific.
    private AudioSource fire_shell;       // 8
    public  AudioSource tank_pop;         // 9
    private AudioSource tank_hit_ground;  // 10
    private AudioSource shell_reload;     // 11
    
    // The Tank's Particles.
    private ParticleSystem ps_dirt_left;
    private ParticleSystem ps_dirt_right;
    
    /// <summary>
    /// The two dirt rotations differ by 180 degrees in y, so the dust points behind whichever way
    /// the tracks are moving.
    /// </summary>
    private Vector3 ps_dirt_forward_euler  = new Vector3(270, 180, 0);
    private Vector3 ps_dirt_backward_euler = new Vector3(270, 0, 0);
    
    // Considering the size of the ying 0.675.
    private Vector3 ps_dirt_forward_position_left  = new Vector3(0, 0, 0.4f);
    private Vector3 ps_dirt_forward_position_right = new Vector3(0, 0, 0.4f);
    
    private Vector3 ps_dirt_backward_position_left  = new Vector3(0, 0, -0.4f);
    private Vector3 ps_dirt_backward_position_right = new Vector3(0, 0, -0.4f);
    
    // The Tube's max-min limitation.
    public static float tubeDownLimit = 270;
    public static float tubeUpLimit   = 330;

    /// <summary>
    /// Flipped at the end of each placeSP, so the hero starts on alternate sides in successive
    /// rounds.
    /// </summary>
    public static bool placeOnsideA = true;
    
    /// <summary>
    /// Row 0 is side A and row 1 is side B; the column is the spawn position 0 to 2 that
    /// initialSpawn turns into an x coordinate.
    /// </summary>
    public static InitialSpawnData[,] initialSpawnPlaces = new InitialSpawnData[2, 3];

    /// <summary>
    /// Stops every AudioSource found in Awake, so the loops and one-shots of a dead tank don't keep
    /// playing.
    /// </summary>
    private void stopSounds() {
      foreach (AudioSource tank_sound in this.all_audio) {
        tank_sound.Stop();
      }
    }

    /// <summary>
    /// Clears all 2 x 3 slots; placeSP relies on empty slots to know where enemies still go, so
    /// this must run before it.
    /// </summary>
    public static void resetInitialPlacement() {
      for (int i = 0; i < 2; ++i) {
        for (int j = 0; j < 3; ++j) {
          initialSpawnPlaces[i,j] = null;
        }
      }
    }
    
    /// <summary>
    /// Resets a pooled tank to its start-of-life state, because the same object is reused across
    /// deaths and rounds and must not keep old speeds, input flags or timers.
    /// </summary>
    public void init(bool player) {
      this.player = player;
      
      if (!this.player) {
        lastShellHit = Vector3.zero;
      }
      else {
        Tank.playerTank = this;
      }
      
      // The fire effect is popped from the pool once and kept by this tank after that, so reuse
      // doesn't take a new one each time.
      if (this.small_fire == null) {
        this.small_fire = Pool.pools[Pool.FIRE_SMALL_IDX].pool.Pop() as GameObject;
      }
      this.ps_small_fire = this.small_fire.GetComponent<ParticleSystem>();
      this.ps_small_fire.Stop();
      
      // The dirt emitters start off; the driving branches of Update turn them on once speed passes
      // a third of the maximum.
      this.ps_dirt_right.enableEmission = 
      this.ps_dirt_left.enableEmission  = false;

      // Tube at its lowest angle, 270, matching tubeDownLimit.
      this.tubeAngle = 270;
      this.tube_v3.x =  270;
      this.tube_v3.y =  180;
      this.tube_v3.z =    0;
  
      // A topAngle of 0 matches the Euler angles (0, 90, 90) given here; Update later rebuilds
      // these from topAngle.
      this.topAngle  =   0;
      this.top_v3.x  =   0;
      this.top_v3.y  =  90;
      this.top_v3.z  =  90;

      // Clears every direction flag so the braking branches of Update don't act on movement left
      // from a past life.
      this.tl_movDir = tr_movDir = this.tankTurnDir = this.movDir = this.topTurnDir = this.tubeTurnDir = 0;

      this.speed = 
      this.tl_speed = tr_speed = 
      this.turnSpeed = 
      this.tubeTurnSpeed = 
      this.topTurnSpeed = 0f;

      this.go_tube_down = this.go_tube_up = this.go_top_right = this.go_top_left = this.go_right = this.go_left = this.go_up = this.go_down = this.go_fire = false;
      
      // firingStarted is 5 s ahead and the reload check needs a further 5 s, so a fresh tank can
      // first fire 10 s after init.
      this.firing_enabled = false;
      firingStarted = Time.time + 5.0f;
      this.isDead = false;
      this.fallDown = false;
      this.fellIntoWater = false;
      // FixedUpdate moves nothing until this is true, so a pooled tank that was never initialised
      // stays still.
      this.placed = true;
      
      
      // Start Health.
      this.health = 100;

      // Gameplay.ph follows the hero's health, so an enemy's init leaves it alone.
      if (this.player) {
        Gameplay.ph.reset();
        Gameplay.ph.set((int) Gameplay.gvals[(int) Gameplay.GVALS.HEALTH_STAT] - 141);
      }

    }

    public bool isDead;
    private bool fellIntoWater = false;
    bool placed = false;

    /// <summary>
    /// Sets up a new round: firstRespawn lets respawn choose its first edge from the hero's
    /// position, the spawn table is cleared, and the game mode picks the placement routine.
    /// </summary>
    public static void SpawnInit() {
      Tank.firstRespawn = true;
      resetInitialPlacement();
      
      if (Gameplay.gameMode == 0) {
        placeT();
      }
      else if (Gameplay.gameMode == 1) {
        placeSP();
      }
      else if (Gameplay.gameMode == 2) {
        placeMP();
      }
    }

    /// <summary>
    /// Shared by all respawns: respawn flips it each time to switch between the two map edges.
    /// </summary>
    public static bool respawnLeft = false;
    public static bool firstRespawn = false;
    
    public static void placeT() {
    }
    
    public static Tank playerTank;
    
    /// <summary>
    /// Single-player setup: the hero is placed at a random slot on the current side, then enemies
    /// fill slots 0 to totalEnemies-1 on the other side, and only once all of them are placed do
    /// the enemies get AI.
    /// </summary>
    public static void placeSP() {
      int pos;
      
      // Random.Range with int bounds excludes the upper one, so pos is 0, 1 or 2, one of the three
      // columns of initialSpawnPlaces.
      pos = Random.Range(0, 3);

      // |  side A   | side B    | player on side A
      // pi [first place set, second set .. third set]
      tmp_go = Pool.pools[Pool.TANK_IDX].pool.Pop() as GameObject;
      tmpt = tmp_go.GetComponent<Tank>();
      
      // The hero is initialised before the health copy below, because init sets health to 100
      // first.
      tmpt.initialSpawn(placeOnsideA, pos, true);
      
      // Set the gameObject to active and store the reference to the tank in some
      // slot so we can communicate with it from now on.
      tmp_go.SetActive(true);
      Gameplay.directHeroGO = tmp_go;
      Gameplay.directHeroTank = tmp_go.GetComponent<Tank>();
      Gameplay.directHeroTank.health = Gameplay.health;
      
      // Below half health the hero starts already burning, and the fire is moved onto the hull at
      // once so it doesn't appear somewhere else for a frame.
      if (Gameplay.directHeroTank.health <= 50 && !tmpt.small_fire.activeSelf) {
        tmpt.small_fire.SetActive(true);
        tmpt.small_fire.transform.position = tmp_go.transform.position;
        tmpt.ps_small_fire.Play(true);
      }
      
      Gameplay.heroDied = false;
      // The hero's slot is on its own side's row, so it never clashes with the enemy loop, which
      // uses the other row.
      initialSpawnPlaces[placeOnsideA ? 0 : 1, pos] = new InitialSpawnData(tmp_go, tmpt);
      
      // Each index is a column of the 3-wide table, so this loop needs totalEnemies of 3 or less.
      for (int i = 0; i < Tank.totalEnemies; ++i) {
        if (initialSpawnPlaces[placeOnsideA ? 1 : 0, i] == null) {
          // We can place enemies now.
          // |  side A   | side B    | player on side A --- placeOnsideA : true
          // |  side B   | side A    | player on side B --- placeOnsideA : false, meaning !placeOnsideA:true, we want first argument true
          tmp_go = Pool.pools[Pool.TANK_IDX].pool.Pop() as GameObject;
          tmpt = tmp_go.GetComponent<Tank>();
          // Enemies go to the side opposite the hero, at slot i.
          tmpt.initialSpawn(!placeOnsideA, i, false);

          tmp_go.SetActive(true);

          initialSpawnPlaces[placeOnsideA ? 1 : 0, i] = new InitialSpawnData(tmp_go, tmpt);
        }
      }

      // Now that all initial tanks are placed,
      // Add AI to enemies.
      for (int i = 0; i < Tank.totalEnemies; ++i) {
        // The first loop filled every null slot in this row up to totalEnemies, so each entry read
        // here is set.
        initialSpawnPlaces[placeOnsideA ? 1 : 0, i].tank_go.AddComponent<AINormal>();
      }
      
      // Set the boolean back for the next initialize.
      placeOnsideA = !placeOnsideA;
    }

    public static void placeMP() {
    }
    
    /// <summary>
    /// Kept so respawn can put the replacement tank back in the same column and row.
    /// </summary>
    public int pos;
    
    /// <summary>
    /// Places the tank at its spawn position: x is one of three evenly spaced points across the
    /// playable width, and z sits half the emission depth inside the chosen side. It then calls
    /// init, and the hero also gets controls and the camera.
    /// </summary>
    public void initialSpawn(bool sideA, int pos, bool player) {
      this.pos = pos;
      
      // Example: mapSize.x 100 with a reduction of 10 gives part = (100 - 20) / 4 = 20, so pos 0,
      // 1 and 2 land at x = 30, 50 and 70, and the two edge points (10 and 90) are never used.
      float part = (Gameplay.mapSize.x - Gameplay.mapSizeReduction.x * 2f) / 4f;  // We have 4 places. Left and Right are broken.
      tmpv3.x = Gameplay.mapSizeReduction.x + part * (pos + 1);
      tmpv3.y = 1.2f;
      
      if (sideA) {
        // Setting the init values for sideA.
        tmpv3.z = Gameplay.mapSizeReduction.z + Gameplay.emissionSizeZ / 2f;
        transform.eulerAngles = eulerSideA;
      }
      else {
        // Setting the init values for sideB.
        tmpv3.z = Gameplay.mapSize.z - Gameplay.mapSizeReduction.z - Gameplay.emissionSizeZ / 2f;
        transform.eulerAngles = eulerSideB;
      }
      // y is fixed at 1.2, so the tank starts just above the 1.6 height that FixedUpdate uses to
      // detect landing.
      transform.position = tmpv3;

      // Stored before init, and read later by respawn to choose the row of the replacement.
      this.sideA = sideA;
      
      // init runs after the transform is set, so the fire effect that placeSP moves to the hull
      // finds the hull already in place.
      init(player);
      
      // add controls to tank.
      if (player) {
        // Only the hero gets TankControls here; enemies get AINormal in placeSP or respawn
        // instead.
        this.gameObject.AddComponent<TankControls>();
        CameraGameplay.sideA = sideA;
        CameraGameplay.tank = this;
      }
    }

    /// <summary>
    /// Sets up component references once per pooled object. Fields filled here are reused on each
    /// respawn, so they are not reset in init.
    /// </summary>
    void Awake() {
      // Set the default.
      this.player = false;
      this.placed = false;
      
      this.small_fire = null;
      
      // Getting the init components.
      tracks = GetComponentsInChildren<Track>(true);
 
      // make sure there is a this.track_right & this.track_left by looping as tank show up on awake once when game start.
      if (tracks.Length == 0) {
        // Objects with no Track children stop here with rb, the sounds and the dirt left unset;
        // Update and FixedUpdate then return early, so those fields are never read.
        return;
      }
      
      // The order depends on GetComponentsInChildren, which follows the hierarchy: the first Track
      // found counts as the right track and the second as the left.
      this.track_right = tracks[0];
      this.track_left = tracks[1];
      
      this.rb = GetComponent<Rigidbody>();
      // The fire point, top and tube are found by child names; renaming those children in the
      // prefab would make FindChild return null here.
      this.tank_shell_fire_position = this.transform.FindChild("tank_top").FindChild("tank_tube").FindChild("tank_shell_fire_position").gameObject;
      
      this.top = this.transform.FindChild("tank_top").gameObject;
      this.tube = transform.FindChild("tank_top").FindChild("tank_tube").gameObject;
      
      // Only the first two particle systems found are used, as right and left dirt, so the order
      // of children in the prefab decides which is which.
      ParticleSystem[] all_dirt = GetComponentsInChildren<ParticleSystem>();
      
      // Setting the right dirt.
      this.ps_dirt_right = all_dirt[0];
      
      // Setting the left dirt.
      this.ps_dirt_left = all_dirt[1];

      // The sounds are taken by position among this object's AudioSource components, so the prefab
      // needs at least 12 in the order noted by the field comments.
      this.all_audio = GetComponents<AudioSource>();

      this.tank_idle      = this.all_audio[0];
      this.tank_moving    = this.all_audio[1];

      // Always start with the first one: top_start , at 2.
      this.top_start          = this.all_audio[2];
      this.top_turning        = this.all_audio[3];
      this.top_stop           = this.all_audio[4];
      
      this.tube_start         = this.all_audio[5];
      this.tube_turning       = this.all_audio[6];
      this.tube_stop          = this.all_audio[7];
      
      this.fire_shell         = this.all_audio[8];
      this.tank_pop           = this.all_audio[9];
      this.tank_hit_ground    = this.all_audio[10];
      this.shell_reload       = this.all_audio[11];
    }

    /// <summary>
    /// Called from died on an enemy before backToPool. It either ends the mission when nothing is
    /// left to fight, or, in single player, drops a replacement tank into this tank's slot near one
    /// edge of the map.
    /// </summary>
    void respawn() {
      if (player) {
        return;
      }

      // Respawns stop when the level disables them or levelCurNumOfRespawns has reached
      // levelNumOfRespawns; died has already lowered totalEnemies, so zero here means this was the
      // last enemy.
      if (!Gameplay.levelDoRespawn || Gameplay.levelNumOfRespawns <= Gameplay.levelCurNumOfRespawns) {
        // Don't respawn.
        if (Tank.totalEnemies == 0) {
          // The gameplay camera script is removed before MissionCompleted is added, so the two
          // don't both drive the camera.
          Destroy(CameraGameplay.mainCam.gameObject.GetComponent<CameraGameplay>());
          Camera.main.gameObject.AddComponent<MissionCompleted>(); // Moved from Gameplay.cs as it wasn't showing the map.
        }
        return;
      }
      
      // Add a respawn here!
      if (Gameplay.gameMode == 1) {
        // Respawn for SP.
        tmp_go = Pool.pools[Pool.TANK_IDX].pool.Pop() as GameObject;
        
        // AI is added before initialSpawn, which calls init; init itself doesn't touch AI or
        // controls.
        tmp_go.AddComponent<AINormal>();
        tmpt = tmp_go.GetComponent<Tank>();
        // The replacement takes this tank's sideA and pos, so it starts from the same spawn point
        // before x and y are changed below.
        tmpt.initialSpawn(sideA, pos, false);
        // Makes FixedUpdate play the landing sound once the new tank falls below 1.6.
        tmpt.fallDown = true;
        
        // Raised 6 units, so the tank appears at about y = 7.2 and drops in under physics.
        tmpv3 = tmp_go.transform.position;
        tmpv3.y += 6;
        
        // A tilt of up to 10 degrees on x and z; while tilted, the check in Update keeps the dirt
        // off.
        tmpv3_2 = tmp_go.transform.eulerAngles;
        tmpv3_2.x += Random.Range(-10f, 10f);
        tmpv3_2.z += Random.Range(-10f, 10f);
        tmp_go.transform.eulerAngles = tmpv3_2;
          
        // On the first respawn the edge is chosen by which half of the map the hero is in; after
        // that respawnLeft alone decides.
        Vector3 hero_loc = Gameplay.directHeroGO.transform.position;
        // When this test fails, respawnLeft is false, so the else-if below always passes; after
        // the first respawn the x therefore alternates between 5 units inside the right edge and 5
        // units inside the left.
        if (hero_loc.x < Gameplay.mapSize.x / 2f && Tank.firstRespawn || Tank.respawnLeft) {
          tmpv3.x = Gameplay.mapSize.x - Gameplay.mapSizeReduction.x - 5f;
          Tank.respawnLeft = false;
        }
        else if (Gameplay.directHeroGO.transform.position.x > Gameplay.mapSize.x / 2f && Tank.firstRespawn || !respawnLeft) {
          tmpv3.x = Gameplay.mapSizeReduction.x + 5f;
          Tank.respawnLeft = true;
        }
        
        // if it has been set beyond the init lvl set all enemies.
        Tank.firstRespawn = false;
        
        // Writes the edge x and the raised y over the spot initialSpawn chose; z stays on this
        // tank's side.
        tmp_go.transform.position = tmpv3;
        // The new tank replaces this tank in the table at the same row and column.
        Tank.initialSpawnPlaces[sideA ? 0 : 1, pos] = new InitialSpawnData(tmp_go, tmpt);
        tmp_go.SetActive(true);
        
        // A burst effect at the drop point, using the same raised position.
        tmp_go = Pool.pools[Pool.BURST_IDX].pool.Pop() as GameObject;
        tmp_go.transform.position = tmpv3;
        tmp_go.SetActive(true);
        
        // Together with the count check above, this caps replacements at levelNumOfRespawns per
        // level.
        Gameplay.levelCurNumOfRespawns += 1;
        // This undoes the decrement the dying tank made in died(), so the live count is
        // unchanged while a respawn is still owed.
        Tank.totalEnemies += 1;
        Debug.Log("level: " + Gameplay.curLevel + " total left:" + Tank.totalEnemies + " " + Gameplay.levelDoRespawn + " " + Gameplay.levelNumOfRespawns + " <= " + Gameplay.levelCurNumOfRespawns);
      }
    }
    
    /// <summary>
    /// Replaces the tank with its broken model in the same pose, hides the tank, adds a large
    /// explosion and then calls died, which sends this object back to the pool.
    /// </summary>
    public void explode() {
      // Get the broken pieces.
      tmp_go = Pool.pools[Pool.TANK_BROKEN_IDX].pool.Pop() as GameObject;
      // The broken model is told whether it was the hero's tank, so it can act on that.
      tmp_tb = tmp_go.GetComponent<TankBroken>();
      tmp_tb.player = this.player;

      // Remove the fire from the tank...
      if (this.small_fire) {
        this.small_fire.AddComponent<FireRemove>();
      }
      
      // Hull, top and tube are copied one by one, so the broken turret keeps the aim this tank had
      // when it exploded.
      tmp_tb.transform.rotation = this.transform.rotation;
      tmp_tb.transform.position = this.transform.position;
      
      this.top_broken = tmp_tb.transform.FindChild("tank_top_broken").gameObject;
      this.top_broken.transform.rotation = this.top.transform.rotation;
      this.top_broken.transform.position = this.top.transform.position;
      
      this.tube_broken = tmp_tb.transform.FindChild("tank_top_broken").FindChild("tank_tube_broken").gameObject;
      
      this.tube_broken.transform.rotation = this.tube.transform.rotation;
      this.tube_broken.transform.position = this.tube.transform.position;
      
      // The camera is detached before the tank is hidden, so it doesn't follow an inactive object.
      if (this.player) {
        CameraGameplay.detach();
      }
      
      // The tank is hidden before the broken model is shown, so the two are never visible
      // together.
      this.gameObject.SetActive(false);
      tmp_go.SetActive(true);
      
      // The transform still reads after SetActive(false); the explosion goes 1 unit above the
      // hull.
      tmpv3 = this.transform.position;
      tmpv3.y += 1;
      
      tmp_go = Pool.pools[Pool.EXPLOSIONS_LARGE_IDX].pool.Pop() as GameObject;
      tmp_go.transform.position = tmpv3;
      tmp_go.SetActive(true);
      
      // Explosion and sinking both reach died, so all death handling lives in that one place.
      died();
    }

    /// <summary>
    /// Shared end of life for both death paths. It marks the tank dead so Update stops, silences
    /// it, updates the enemy count or runs the hero's game-over path, then calls respawn and
    /// backToPool in that order.
    /// </summary>
    private void died() {
      isDead = true;
      this.stopSounds();
      // Only an enemy lowers the count of enemies left, whether it exploded or sank.
      if (!player) {
        // For an enemy with a respawn still owed, respawn adds this back, so the count only falls
        // for good when no replacement comes.
        Tank.totalEnemies -= 1;
      }

      // The hero's path removes controls and the gameplay camera and adds a DeathCam fixed on
      // where the tank died.
      if (player) {
        if (Gameplay.gameMode == 1) {
          Gameplay.SP_HeroDied();
        }
        // Hero died.
        Gameplay.heroDied = true;
        // removePlayer clears the input flags, so a hero object later reused from the pool starts
        // without stale input.
        this.removePlayer();
        if (Gameplay.gameMode == 1) {
          Gameplay.audio_gameover.Play();
          // incase you have more shells, remove this script or will crash.
          if (Camera.main.GetComponent<GetReady>()) {
            Destroy(Camera.main.GetComponent<GetReady>());
          }
        }
        // The DeathCam is added before CameraGameplay is destroyed; Destroy takes effect at the
        // end of the frame, so both exist briefly.
        DeathCam dc = CameraGameplay.mainCam.gameObject.AddComponent<DeathCam>();
        Destroy(CameraGameplay.mainCam.gameObject.GetComponent<CameraGameplay>());
        dc.watch_v3 = this.transform.position;
        // A tank that died by sinking shows as not hit on the death camera.
        dc.wasHit = !fellIntoWater;
      }
      
      // Remove the AI script, respawn an enemy if required
      // and send to pool.
      respawn();
      backToPool();
    }
    
    /// <summary>
    /// Zeros the Rigidbody's motion and strips enemy AI so the pooled object carries neither into
    /// its next use, then hands it to its Prefab component.
    /// </summary>
    private void backToPool() {
      // A chained assignment: angular and linear velocity both become Vector3.zero.
      rb.angularVelocity = rb.velocity = Vector3.zero;

      // Remove The AI script. for SP.
      if (!player) {
        if (GetComponent<AINormal>()) {
          Destroy(this.GetComponent<AINormal>());
        }
      }
      
      // Must be last, since returnToPool may deactivate this object.
      this.gameObject.GetComponent<Prefab>().returnToPool();
    }
    
    /// <summary>
    /// Cuts the link between the hero's input and this tank: both control scripts are destroyed,
    /// all go_* flags are cleared, and the camera lets go of the tank.
    /// </summary>
    public void removePlayer() {
      // The control script sits on the main camera, not on the tank, so it is removed from there.
      Destroy(Camera.main.gameObject.GetComponent<CameraGameplayControls>());
      Destroy(this.GetComponent<TankControls>());
      go_fire = go_down = go_up = go_left= go_right = 
      go_top_left = go_top_right = 
      go_tube_up = go_tube_down = false;
      CameraGameplay.tank = null;
      CameraGameplay.detach();
    }

    /// <summary>
    /// Per-frame logic in a fixed order: reload timer and firing; one hull-movement branch chosen
    /// by the go_* flags; track speeds pushed to the Track components; the tilt check for dirt;
    /// then the top and tube rotations, each eased with acceleration and braking and clamped to its
    /// limits.
    /// </summary>
    void Update() {
      // A dead tank, or an object without tracks, skips everything, including firing and turret
      // movement.
      if (isDead || this.tracks.Length == 0) {
        // If dead don't move or check for input.
        return;
      }
      
      // Keeps the fire effect on the hull, since the effect is a separate pooled object and not a
      // child of the tank.
      if (this.small_fire != null && this.small_fire.activeSelf) {
        this.small_fire.transform.position = this.transform.position;
      }
      
      // Only one of these four branches runs per frame, chosen in order: fire, reload sound,
      // reload done, countdown text.
      if (go_fire && firing_enabled) {
        if (!player) {
          this.shell_landed = false;
        }
        
        // Clearing firing_enabled at once means that holding go_fire cannot fire again until 5 s
        // have passed.
        firing_enabled = false;
        this.reloadSndPlayed = false;
        
        if (player) {
          Gameplay.reload_text.color = Color.red;
        }
        
        // The reload timer starts from the moment of the shot.
        firingStarted = Time.time;
        tmp_go = Pool.pools[Pool.TANK_SHELL_IDX].pool.Pop() as GameObject;

        // Fixed an issue with the uploaded shell, it will be a child of the top and copy it's transform causing a really big shell instead of a tiny one.
        tmp_go.transform.parent = this.tank_shell_fire_position.transform;
        // And after the copy to that points transaf and rotation then add back the parenet as NULL.
        tmp_go.transform.localPosition = Vector3.zero;
        tmp_go.transform.parent        = null;

        // The shell gets a reference back to this tank, so it can report where it lands.
        tmp_go.GetComponent<ProjectileRotated>().tank = this;
        tmp_go.SetActive(true);
        
        /* 
           x:330 ~ x:270
           Max Speed y: 500 z: 500
           x:330 ~ x:300, min.speed = 0f,
           x:290 ~ x:270, max.speed = 500f,
           */
        if (tubeAngle < 300) {
          // Below 300 the force grows with the angle by 1 unit per degree: at 270 (lowest) it is
          // 770 and at 299 it is 799.
          this.shellForce = 500 + tubeAngle;
        }
        else {
          // From 300 up the angle term is scaled by 1 + (330 - angle) / 50: at 300 the force is
          // 500 + 300 * 1.6 = 980, at 315 it is 500 + 315 * 1.3 = 909.5, and at 330 it is 830.
          this.shellForce = 500 + tubeAngle * (1 + (330 - tubeAngle) / 50);
        }
        // An impulse along the fire point's forward axis, which follows both the top's yaw and the
        // tube's pitch.
        tmp_go.GetComponent<Rigidbody>().AddForce(this.tank_shell_fire_position.transform.forward * this.shellForce, ForceMode.Impulse);
        
        fire_shell.Play();

        ps_firing_blast.Play();

        // Only the hero's shots shake the camera.
        if (player) {
          cg.explosionShake(5f, 5f);
        }
      }
      else if (player && !firing_enabled && !reloadSndPlayed && Time.time - firingStarted >= 4.5f) {
        // This branch runs once per reload, 4.5 s after the shot, and only for the hero; in that
        // frame the 5 s check below is skipped, but it passes on a later frame.
        reloadSndPlayed = true;
        shell_reload.Play();
      }
      else if (!firing_enabled && Time.time - firingStarted >= 5.0f) {
        // Make the tank firing again.
        firing_enabled = true;
        // The green text is set once, in the frame firing is enabled again; enemies share the
        // timer but change no text.
        if (player) {
          Gameplay.reload_text.color = Color.green;
          Gameplay.reload_text.text = "Reloaded";
        }
      }
      else if (player && !firing_enabled) {
        // Shows 6 minus the seconds passed, truncated: 2.3 s after a shot it reads "Reloading 3".
        Gameplay.reload_text.text = "Reloading " + ((int) ((6.0f - (Time.time - firingStarted))));
      }

      // With no movement key held, the tank coasts: the hull turn brakes at turnDecel, and the
      // hull and track speeds brake at decel, until each reaches zero and its direction is
      // cleared.
      if (!go_left && !go_right && !go_up && !go_down) {
        // Stop moving, Stop sounds, etc.
        this.ps_dirt_left.enableEmission =
        this.ps_dirt_right.enableEmission = false;
        
        if (!tank_idle.isPlaying) {
          tank_moving.Stop();
          tank_idle.Play();
        }

        // Braking clamps at zero instead of crossing it, so the tank never starts turning the
        // other way on its own.
        if (tankTurnDir != 0) {
          if (turnSpeed < 0) {
            turnSpeed += turnDecel * Time.deltaTime;
            if (turnSpeed >= 0) {
              turnSpeed = 0;
              tankTurnDir = 0;
            }
          }
          else if (turnSpeed > 0) {
            turnSpeed -= turnDecel * Time.deltaTime;
            if (turnSpeed <= 0) {
              turnSpeed = 0;
              tankTurnDir = 0;
            }
          }
        }
        
        // A track on a tank that is only turning (movDir 0) slows twice as fast, so a spin in
        // place stops sooner than a forward roll.
        if (tl_speed > 0) {
          if (tankTurnDir != 0 && movDir == 0) {
            tl_speed -= 2 * decel * Time.deltaTime;
          }
          else {
            tl_speed -= decel * Time.deltaTime;
          }
          if (tl_speed <= 0) {
            tl_speed = 0;
            tl_movDir = 0;
          }
        }

        if (tr_speed > 0) {
          if (tankTurnDir != 0 && movDir == 0) {
            tr_speed -= 2 * decel * Time.deltaTime;
          }
          else {
            tr_speed -= decel * Time.deltaTime;
          }
          if (tr_speed <= 0) {
            tr_speed = 0;
            tr_movDir = 0;
          }
        }
        
        // Whichever sign speed has, it moves toward zero and stops there; at decel 3, full speed
        // 1.5 takes 0.5 s to stop.
        if (speed > 0) {
          speed -= decel * Time.deltaTime;
          if (speed <= 0) {
            speed = 0;
            movDir = 0;
          }
        }
        else if (speed < 0) {
          speed += decel * Time.deltaTime;
          if (speed >= 0) {
            speed = 0;
            movDir = 0;
          }
        }
      }
      else if (!go_left && !go_right && go_up) {
        // Forward.
        if (tankTurnDir != 0) {
          // Forward with no turn key: any hull turn left over is braked first, in the same way as
          // when coasting.
          if (turnSpeed < 0) {
            turnSpeed += turnDecel * Time.deltaTime;
            if (turnSpeed >= 0) {
              turnSpeed = 0;
              tankTurnDir = 0;
            }
          }
          else if (turnSpeed > 0) {
            turnSpeed -= turnDecel * Time.deltaTime;
            if (turnSpeed <= 0) {
              turnSpeed = 0;
              tankTurnDir = 0;
            }
          }
        }
        
        // Still rolling backward: the tank brakes at decel and kicks no dirt until speed crosses
        // zero; only after that does the forward branch below take over.
        if (speed < 0) {
          if (tl_speed > 0) {
            tl_speed -= decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_movDir = 1;
              tl_speed += 2f * tl_speed;
              track_left.setSpeed(tl_speed, true);
            }
          }
          if (tr_speed > 0) {
            tr_speed -= decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_movDir = 1;
              tr_speed += 2f * tr_speed;
              track_right.setSpeed(tr_speed, true);
            }
          }
          
          // speed moves toward zero without a clamp here, so it may end the frame a little above
          // zero; the next frame then takes the accelerate branch.
          speed += decel * Time.deltaTime;

          if (ps_dirt_left.isPlaying) {
            ps_dirt_left.enableEmission  = false;
          }
          if (ps_dirt_right.isPlaying) {
            ps_dirt_right.enableEmission = false;
          }
          
        }
        else {
          // The engine sound switches from idle to moving only when it isn't already playing, so
          // it doesn't restart every frame.
          if (!tank_moving.isPlaying) {
            tank_idle.Stop();
            tank_moving.Play();
          }
          
          // movDir records the intended direction; FixedUpdate moves by the signed speed alone.
          movDir = 1;
          // setSpeed with the direction flag is called only when a track changes direction; plain
          // setSpeed is called for every frame at the end of the movement code.
          if (tl_movDir != 1) {
            tl_movDir = 1;
            track_left.setSpeed(tl_speed, true);
          }
          
          // Each track and the hull speed rise by accel per second and are clamped to maxSpeed.
          tl_speed += accel * Time.deltaTime;
          if (tl_speed >= maxSpeed) {
            tl_speed = maxSpeed;
          }
          
          if (tr_movDir != 1) {
            tr_movDir = 1;
            track_right.setSpeed(tr_speed, true);
          }
          
          tr_speed += accel * Time.deltaTime;
          if (tr_speed >= maxSpeed) {
            tr_speed = maxSpeed;
          }
          
          speed += accel * Time.deltaTime;
          if (speed >= maxSpeed) {
            speed = maxSpeed;
          }

          // Dirt starts only above a third of maxSpeed, 0.5 with the default of 1.5, and is
          // pointed and placed for forward motion.
          if (speed > maxSpeed / 3f) {
            this.ps_dirt_right.gameObject.transform.localEulerAngles = this.ps_dirt_left.gameObject.transform.localEulerAngles  = ps_dirt_forward_euler;

            this.ps_dirt_left.gameObject.transform.localPosition  = ps_dirt_forward_position_left;
            this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_forward_position_right;
            
            if (!ps_dirt_left.enableEmission) {
              ps_dirt_left.enableEmission = true;
            }
            if (!ps_dirt_right.enableEmission) {
              ps_dirt_right.enableEmission = true;
            }
          }
        }
      }
      else if (!go_left && !go_right && go_down) {
        // Backward.
        if (tankTurnDir != 0) {
          if (turnSpeed < 0) {
            turnSpeed += turnDecel * Time.deltaTime;
            if (turnSpeed >= 0) {
              turnSpeed = 0;
              tankTurnDir = 0;
            }
          }
          else if (turnSpeed > 0) {
            turnSpeed -= turnDecel * Time.deltaTime;
            if (turnSpeed <= 0) {
              turnSpeed = 0;
              tankTurnDir = 0;
            }
          }
        }
        
        // The mirror of the forward case: a tank still going forward brakes until speed drops
        // through zero, and only then drives backward.
        if (speed > 0) {
          if (tl_speed > 0) {
            tl_speed -= decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_movDir = -1;
              tl_speed += 2f * tl_speed;
              track_left.setSpeed(tl_speed, false);
            }
          }
          if (tr_speed > 0) {
            tr_speed -= decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_movDir = -1;
              tr_speed += 2f * tr_speed;
              track_right.setSpeed(tr_speed, false);
            }
          }
          
          // Like the forward case, this may overshoot zero by one frame's step before the backward
          // branch takes over.
          speed -= decel * Time.deltaTime;

          if (ps_dirt_left.isPlaying) {
            ps_dirt_left.enableEmission  = false;
          }
          if (ps_dirt_right.isPlaying) {
            ps_dirt_right.enableEmission = false;
          }
        }
        else {
          if (!tank_moving.isPlaying) {
            tank_idle.Stop();
            tank_moving.Play();
          }
          
          // Reverse drives both tracks with direction -1 and the false flag.
          movDir = -1;
          if (tl_movDir != -1) {
            tl_movDir = -1;
            track_left.setSpeed(tl_speed, false);
          }
          
          tl_speed += accel * Time.deltaTime;
          if (tl_speed >= maxSpeed) {
            tl_speed = maxSpeed;
          }
          
          if (tr_movDir != -1) {
            tr_movDir = -1;
            track_right.setSpeed(tr_speed, false);
          }
          
          tr_speed += accel * Time.deltaTime;
          if (tr_speed >= maxSpeed) {
            tr_speed = maxSpeed;
          }
          
          // Clamped at -maxSpeed, so reverse is as fast as forward.
          speed -= accel * Time.deltaTime;
          if (speed <= -maxSpeed) {
            speed = -maxSpeed;
          }
          
          // Dirt in reverse starts below -0.5 with the default maxSpeed, using the backward
          // rotation and position.
          if (speed < -maxSpeed / 3f) {
            this.ps_dirt_right.gameObject.transform.localEulerAngles = this.ps_dirt_left.gameObject.transform.localEulerAngles = ps_dirt_backward_euler;
            
            this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_backward_position_left;
            this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_backward_position_right;

            // Not needed as it's an if... but for clearity.
            if (!ps_dirt_left.enableEmission) {
              ps_dirt_left.enableEmission = true;
            }
            if (!ps_dirt_right.enableEmission) {
              ps_dirt_right.enableEmission = true;
            }
          }
        }
      }
      else if (go_left && !go_up && !go_down) {
        // Turn left on the spot.
        if (tankTurnDir != -1) {
          // Turning on the spot: unless the hull is already turning left, the tracks first brake
          // at twice decel, so they drop their old direction before spinning.
          if (tl_speed > 0) {
            tl_speed -= 2f * decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_speed = 0;
              tl_movDir = 0;
            }
          }
          if (tr_speed > 0) {
            tr_speed -= 2f * decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_speed = 0;
              tr_movDir = 0;
            }
          }
        }
        
        if (tankTurnDir == 1) {
          // direction is right but we want to turn left so decrease slower.
          turnSpeed -= turnDecel * Time.deltaTime;
          if (turnSpeed <= 0) {
            turnSpeed = 0;
            tankTurnDir = 0;
          }
        }
        
        // Any hull speed is bled at four times decel, 12 per second, and the turn only starts once
        // speed is exactly zero; full speed 1.5 takes 0.125 s to clear.
        if (speed > 0) {
          speed -= 4f * decel * Time.deltaTime;
          if (speed <= 0) {
            speed = 0;
            movDir = 0;
          }
        }
        else if (speed < 0) {
          speed += 4f * decel * Time.deltaTime;
          if (speed >= 0) {
            speed = 0;
            movDir = 0;
          }
        }
        else {
          // Still set while a right turn brakes down, which blocks a left turn until the right
          // turn has stopped.
          if (tankTurnDir != 1) {
            if (!tank_moving.isPlaying) {
              tank_idle.Stop();
              tank_moving.Play();
            }
            
            tankTurnDir = -1;
            
            // A negative turnSpeed turns left; it is clamped at -30 degrees per second.
            turnSpeed -= turnAccel * Time.deltaTime;
            if (turnSpeed <= -maxTurnSpeed) {
              turnSpeed = -maxTurnSpeed;
            }
            
            if (tl_movDir != -1) {
              tl_movDir = -1;
              track_left.setSpeed(tl_speed, false);
            }
            
            tl_speed += accel * Time.deltaTime;
            if (tl_speed >= maxSpeed) {
              tl_speed = maxSpeed;
            }
            
            if (tr_movDir != 1) {
              tr_movDir = 1;
              track_right.setSpeed(tr_speed, true);
            }
            
            tr_speed += accel * Time.deltaTime;
            if (tr_speed >= maxSpeed) {
              tr_speed = maxSpeed;
            }

            // Set dirt playing particles.
            if (turnSpeed < -maxTurnSpeed / 3f) {
              // Dirt starts once the turn passes a third of the maximum, 10 degrees per second;
              // the left track throws dirt backward and the right forward, matching their opposite
              // directions.
              this.ps_dirt_left.gameObject.transform.localEulerAngles         = ps_dirt_backward_euler;
              this.ps_dirt_right.gameObject.transform.localEulerAngles = ps_dirt_forward_euler;

              this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_backward_position_left;
              this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_forward_position_right;

              if (!ps_dirt_left.enableEmission) {
                ps_dirt_left.enableEmission = true;
              }
              if (!ps_dirt_right.enableEmission) {
                ps_dirt_right.enableEmission = true;
              }
            }
          }
        }
      }
      else if (go_right && !go_up && !go_down) {
        // The mirror of the left turn: the tracks brake unless the hull is already turning right.
        if (tankTurnDir != 1) {
          if (tl_speed > 0) {
            tl_speed -= 2f * decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_speed = 0;
              tl_movDir = 0;
            }
          }
          if (tr_speed > 0) {
            tr_speed -= 2f * decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_speed = 0;
              tr_movDir = 0;
            }
          }
        }
        
        if (tankTurnDir == -1) {
          // direction is left but we want to turn right so decrease slower.
          turnSpeed += turnDecel * Time.deltaTime;
          if (turnSpeed >= 0) {
            turnSpeed   = 0;
            tankTurnDir = 0;
          }
        }
        
        // As with the left turn, the hull speed must reach zero before the spin begins.
        if (speed > 0) {
          speed -= 4f * decel * Time.deltaTime;
          if (speed <= 0) {
            speed = 0;
            movDir = 0;
          }
        }
        else if (speed < 0) {
          speed += 4f * decel * Time.deltaTime;
          if (speed >= 0) {
            speed = 0;
            movDir = 0;
          }
        }
        else {
          // A left turn that is still braking (tankTurnDir -1) blocks the right turn until it
          // ends.
          if (tankTurnDir != -1) {
            if (!tank_moving.isPlaying) {
              tank_idle.Stop();
              tank_moving.Play();
            }
            
            tankTurnDir = 1;
            
            // Positive turnSpeed turns right, clamped at +30; the left track runs forward and the
            // right backward.
            turnSpeed += turnAccel * Time.deltaTime;
            if (turnSpeed >= maxTurnSpeed) {
              turnSpeed = maxTurnSpeed;
            }
            
            if (tl_movDir != 1) {
              tl_movDir = 1;
              track_left.setSpeed(tl_speed, true);
            }
            
            tl_speed += accel * Time.deltaTime;
            if (tl_speed >= maxSpeed) {
              tl_speed = maxSpeed;
            }
            
            if (tr_movDir != -1) {
              tr_movDir = -1;
              track_right.setSpeed(tr_speed, false);
            }
            
            tr_speed += accel * Time.deltaTime;
            if (tr_speed >= maxSpeed) {
              tr_speed = maxSpeed;
            }

            // Set dirt playing particles.
            if (turnSpeed > maxTurnSpeed / 3f) {
              this.ps_dirt_left.gameObject.transform.localEulerAngles  = ps_dirt_forward_euler;
              this.ps_dirt_right.gameObject.transform.localEulerAngles = ps_dirt_backward_euler;

              this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_forward_position_left;
              this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_backward_position_right;

              if (!ps_dirt_left.enableEmission) {
                ps_dirt_left.enableEmission = true;
              }
              if (!ps_dirt_right.enableEmission) {
                ps_dirt_right.enableEmission = true;
              }
            }
          }
        }
      }
      else if (go_left && go_up) {
        // Forward while turning left: only an opposite right turn is braked first; after that hull
        // speed and the left turn build up together.
        if (tankTurnDir == 1 && turnSpeed > 0) {
          // direction is right but we want to turn left so decrease slower.
          turnSpeed -= turnDecel * Time.deltaTime;
          if (turnSpeed <= 0) {
            turnSpeed = 0;
            tankTurnDir = 0;
          }
        }
        
        // If the hull is still going backward, it brakes and no turn builds until speed reaches
        // zero.
        if (speed < 0) {
          if (tl_speed > 0) {
            tl_speed -= decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_movDir = 1;
              tl_speed += 2f * tl_speed;
              track_left.setSpeed(tl_speed, true);
            }
          }
          if (tr_speed > 0) {
            tr_speed -= decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_movDir = 1;
              tr_speed += 2f * tr_speed;
              track_right.setSpeed(tr_speed, true);
            }
          }

          speed += decel * Time.deltaTime;
        }
        else {
          // While a right turn is still braking, nothing in this block runs, so the tank neither
          // speeds up nor turns left yet.
          if (tankTurnDir != 1) {
            if (!tank_moving.isPlaying) {
              tank_idle.Stop();
              tank_moving.Play();
            }
            
            // Both tracks run forward at the same speed; the turn comes only from turnSpeed, which
            // FixedUpdate adds as a rotation.
            movDir      =  1;
            tankTurnDir = -1;
            
            turnSpeed  -= turnAccel * Time.deltaTime;
            if (turnSpeed <= -maxTurnSpeed) {
              turnSpeed = -maxTurnSpeed;
            }
            
            if (tl_movDir != 1) {
              tl_movDir = 1;
              track_left.setSpeed(tl_speed, true);
            }
            
            tl_speed += accel * Time.deltaTime;
            if (tl_speed >= this.maxSpeed) {
              tl_speed = maxSpeed;
            }
            
            if (tr_movDir != 1) {
              tr_movDir = 1;
              track_right.setSpeed(tr_speed, true);
            }
            
            tr_speed += accel * Time.deltaTime;
            if (tr_speed >= maxSpeed) {
              tr_speed = maxSpeed;
            }
            
            speed += accel * Time.deltaTime;
            if (speed >= maxSpeed) {
              speed = maxSpeed;
            }

            if (speed > maxSpeed / 3f) {
              this.ps_dirt_left.gameObject.transform.localEulerAngles = this.ps_dirt_right.gameObject.transform.localEulerAngles = ps_dirt_forward_euler;
              
              this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_forward_position_left;
              this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_forward_position_right;
              
              if (!ps_dirt_left.enableEmission) {
                ps_dirt_left.enableEmission = true;
              }
              if (!ps_dirt_right.enableEmission) {
                ps_dirt_right.enableEmission = true;
              }
            }
          }
        }
      }
      else if (go_right && go_up) {
        // The mirror of forward-left: a left turn is braked before the right turn builds.
        if (tankTurnDir == -1 && turnSpeed < 0) {
          // direction is left but we want to turn right so decrease slower.
          turnSpeed += turnDecel * Time.deltaTime;
          if (turnSpeed >= 0) {
            turnSpeed = 0;
            tankTurnDir = 0;
          }
        }
        
        if (speed < 0) {
          if (tl_speed > 0) {
            tl_speed -= decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_movDir = 1;
              tl_speed += 2f * tl_speed;
              track_left.setSpeed(tl_speed, true);
            }
          }
          if (tr_speed > 0) {
            tr_speed -= decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_movDir = 1;
              tr_speed += 2f * tr_speed;
              track_right.setSpeed(tr_speed, true);
            }
          }

          speed += decel * Time.deltaTime;
        }
        else {
          // A left turn that is still braking blocks this forward-right block.
          if (tankTurnDir != -1) {
            if (!tank_moving.isPlaying) {
              tank_idle.Stop();
              tank_moving.Play();
            }
            
            // Forward plus a positive turnSpeed turns the hull right while it moves.
            movDir      =  1;
            tankTurnDir =  1;
            
            turnSpeed  += turnAccel * Time.deltaTime;
            if (turnSpeed >= maxTurnSpeed) {
              turnSpeed = maxTurnSpeed;
            }
            
            if (tl_movDir != 1) {
              tl_movDir = 1;
              track_left.setSpeed(tl_speed, true);
            }
            
            tl_speed += accel * Time.deltaTime;
            if (tl_speed >= maxSpeed) {
              tl_speed = maxSpeed;
            }
            
            if (tr_movDir != 1) {
              tr_movDir = 1;
              track_right.setSpeed(tr_speed, true);
            }
            
            tr_speed += accel * Time.deltaTime;
            if (tr_speed >= maxSpeed) {
              tr_speed = maxSpeed;
            }
            
            speed += accel * Time.deltaTime;
            if (speed >= maxSpeed) {
              speed = maxSpeed;
            }
            
            if (speed > maxSpeed / 3f) {
              this.ps_dirt_left.gameObject.transform.localEulerAngles = this.ps_dirt_right.gameObject.transform.localEulerAngles = ps_dirt_forward_euler;

              this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_forward_position_left;
              this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_forward_position_right;
              
              if (!ps_dirt_left.enableEmission) {
                ps_dirt_left.enableEmission = true;
              }
              if (!ps_dirt_right.enableEmission) {
                ps_dirt_right.enableEmission = true;
              }
            }
          }
        }
      }
      else if (go_right && go_down) {
        // Backward while holding right: here the hull turns with negative turnSpeed, which is the
        // sign used for left in the turns on the spot.
        if (tankTurnDir == 1 && turnSpeed > 0) {
          // direction is right but we want to turn left so decrease slower.
          turnSpeed -= turnDecel * Time.deltaTime;
          if (turnSpeed <= 0) {
            turnSpeed = 0;
            tankTurnDir = 0;
          }
        }
        
        if (speed > 0) {
          if (tl_speed > 0) {
            tl_speed -= decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_movDir = 1;
              tl_speed += 2f * tl_speed;
              track_left.setSpeed(tl_speed, false);
            }
          }
          if (tr_speed > 0) {
            tr_speed -= decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_movDir = 1;
              tr_speed += 2f * tr_speed;
              track_right.setSpeed(tr_speed, false);
            }
          }
          
          speed -= decel * Time.deltaTime;
        }
        else {
          // The turn and the reverse build only when the hull isn't still in a positive turn.
          if (tankTurnDir != 1) {
            if (!tank_moving.isPlaying) {
              tank_idle.Stop();
              tank_moving.Play();
            }
            
            // Backward movement with tankTurnDir -1, so turnSpeed is pushed negative below.
            movDir      = -1;
            tankTurnDir = -1;
            
            turnSpeed  -= turnAccel * Time.deltaTime;
            if (turnSpeed <= -maxTurnSpeed) {
              turnSpeed = -maxTurnSpeed;
            }
            
            if (tl_movDir != -1) {
              tl_movDir = -1;
              track_left.setSpeed(tl_speed, false);
            }
            
            tl_speed += accel * Time.deltaTime;
            if (tl_speed >= maxSpeed) {
              tl_speed = maxSpeed;
            }
            
            if (tr_movDir != -1) {
              tr_movDir = -1;
              track_right.setSpeed(tr_speed, false);
            }
            
            tr_speed += accel * Time.deltaTime;
            if (tr_speed >= maxSpeed) {
              tr_speed = maxSpeed;
            }
            
            speed -= accel * Time.deltaTime;
            if (speed <= -maxSpeed) {
              speed = -maxSpeed;
            }
            if (speed < -maxSpeed / 3f) {
              this.ps_dirt_left.gameObject.transform.localEulerAngles = this.ps_dirt_right.gameObject.transform.localEulerAngles = ps_dirt_backward_euler;
              
              this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_backward_position_left;
              this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_backward_position_right;
              
              if (!ps_dirt_left.enableEmission) {
                ps_dirt_left.enableEmission = true;
              }
              if (!ps_dirt_right.enableEmission) {
                ps_dirt_right.enableEmission = true;
              }
            }
          }
        }
      }
      else if (go_left && go_down) {
        // Backward while holding left: the hull turns with positive turnSpeed, the mirror of
        // backward-right.
        if (tankTurnDir == -1 && turnSpeed < 0) {
          // direction is left but we want to turn right so decrease slower.
          turnSpeed += turnDecel * Time.deltaTime;
          if (turnSpeed >= 0) {
            turnSpeed = 0;
            tankTurnDir = 0;
          }
        }
        
        if (speed > 0) {
          if (tl_speed > 0) {
            tl_speed -= decel * Time.deltaTime;
            if (tl_speed <= 0) {
              tl_movDir = 1;
              tl_speed += 2f * tl_speed;
              track_left.setSpeed(tl_speed, false);
            }
          }
          if (tr_speed > 0) {
            tr_speed -= decel * Time.deltaTime;
            if (tr_speed <= 0) {
              tr_movDir = 1;
              tr_speed += 2f * tr_speed;
              track_right.setSpeed(tr_speed, false);
            }
          }

          speed -= decel * Time.deltaTime;
        }
        else {
          // A negative turn that is still braking blocks this block until it ends.
          if (tankTurnDir != -1) {
            if (!tank_moving.isPlaying) {
              tank_idle.Stop();
              tank_moving.Play();
            }
            
            // Backward movement with tankTurnDir 1, so turnSpeed grows positive below.
            movDir      = -1;
            tankTurnDir =  1;
            
            turnSpeed  += turnAccel * Time.deltaTime;
            if (turnSpeed >= maxTurnSpeed) {
              turnSpeed = maxTurnSpeed;
            }
            
            if (tl_movDir != -1) {
              tl_movDir = -1;
              track_left.setSpeed(tl_speed, false);
            }
            
            tl_speed += accel * Time.deltaTime;
            if (tl_speed >= maxSpeed) {
              tl_speed = maxSpeed;
            }
            
            if (tr_movDir != -1) {
              tr_movDir = -1;
              track_right.setSpeed(tr_speed, false);
            }
            
            tr_speed += accel * Time.deltaTime;
            if (tr_speed >= maxSpeed) {
              tr_speed = maxSpeed;
            }
            
            speed -= accel * Time.deltaTime;
            if (speed <= -maxSpeed) {
              speed = -maxSpeed;
            }
              
            if (speed < -maxSpeed / 3f) {
              this.ps_dirt_left.gameObject.transform.localEulerAngles = this.ps_dirt_right.gameObject.transform.localEulerAngles = ps_dirt_backward_euler;

              this.ps_dirt_left.gameObject.transform.localPosition = ps_dirt_backward_position_left;
              this.ps_dirt_right.gameObject.transform.localPosition = ps_dirt_backward_position_right;

              if (!ps_dirt_left.enableEmission) {
                ps_dirt_left.enableEmission = true;
              }
              if (!ps_dirt_right.enableEmission) {
                ps_dirt_right.enableEmission = true;
              }
            }
          }
        }
      }
      

      // The speeds are sent every frame, even when no key is held, so the tracks keep following
      // the braking values.
      track_left.setSpeed(tl_speed);
      track_right.setSpeed(tr_speed);

      // An exact float comparison: any roll or pitch away from the upright pose (x 270, z 0) turns
      // the dirt off and clears particles already emitted, so a tilted or falling tank leaves no
      // dust.
      if (this.transform.localEulerAngles.x != 270 || this.transform.localEulerAngles.z != 0) {
        this.ps_dirt_left.enableEmission = ps_dirt_right.enableEmission = false;
        this.ps_dirt_left.Clear();
        this.ps_dirt_right.Clear();
      }
      
      // TOP
      if (go_top_left) {
        // Reversing the turret's direction brakes the old turn at twice turnDecel, 200 degrees per
        // second, before a new turn starts on a later frame.
        if (topTurnDir == 1) {
          // Right -> Left so slow it down a bit.
          if (topTurnSpeed > 0) {
            topTurnSpeed -= turnDecel * 2f * Time.deltaTime;
            if (topTurnSpeed <= 0) {
              topTurnSpeed = 0;
              topTurnDir = 0;
            }
          }
        }
        else {
          if (topTurnDir != -1) {
            top_start.Play();
            if (!top_turning.isPlaying) {
              top_turning.Play();
            }
          }
          topTurnDir = -1;
          // The turret builds its own turn speed up to 30 degrees per second, separate from the
          // hull's turnSpeed.
          if (topTurnSpeed > -maxTurnSpeed) {
            topTurnSpeed -= turnAccel * Time.deltaTime;
            if (topTurnSpeed <= -maxTurnSpeed) {
              topTurnSpeed = -maxTurnSpeed;
            }
          }
        }
      }
      else if (go_top_right) {
        // Same as the left case; once the left turn has braked to zero, the start sound plays in
        // that same frame.
        if (topTurnDir == -1) {
          // Left -> Right so slow it down a bit.
          if (topTurnSpeed < 0) {
            topTurnSpeed += turnDecel * 2f * Time.deltaTime;
            if (topTurnSpeed >= 0) {
              topTurnSpeed = 0;
              topTurnDir = 0;
              // The sound is replayed here because the next frame enters the else branch with
              // topTurnDir already 0, and the != 1 check there will play it again.
              top_start.Play();
              if (!top_turning.isPlaying) {
                top_turning.Play();
              }
            }
          }
        }
        else {
          // The start sound plays only when the direction changes, while the turning loop keeps
          // playing as long as the top moves.
          if (topTurnDir != 1) {
            top_start.Play();
            if (!top_turning.isPlaying) {
              top_turning.Play();
            }
          }
          topTurnDir = 1;
          if (topTurnSpeed < maxTurnSpeed) {
            topTurnSpeed += turnAccel * Time.deltaTime;
            if (topTurnSpeed >= maxTurnSpeed) {
              topTurnSpeed = maxTurnSpeed;
            }
          }
        }
      }
      else {
        // With no top key held, the turning loop switches to the stop sound at once, while the
        // speed still brakes to zero over the next frames.
        if (topTurnDir != 0) {
          if (top_turning.isPlaying) {
            top_stop.Play();
            top_turning.Stop();
          }
          if (topTurnDir == -1) {
            if (topTurnSpeed < 0) {
              // Slowing down.
              topTurnSpeed += turnDecel * 2f * Time.deltaTime;
              if (topTurnSpeed >= 0) {
                topTurnSpeed = 0;
                topTurnDir = 0;
              }
            }
          }
          else if (topTurnDir == 1 && topTurnSpeed > 0) {
            topTurnSpeed -= turnDecel * 2f * Time.deltaTime;
            if (topTurnSpeed <= 0) {
              topTurnSpeed = 0;
              topTurnDir = 0;
            }
          }
        }
      }

      // Integrates over the frame: at 30 degrees per second, going from centre to the 90 degree
      // limit takes 3 s.
      topAngle += topTurnSpeed * Time.deltaTime;
      
      // At either limit the angle is clamped, and the turning sound gives way to the stop sound;
      // topTurnSpeed isn't cleared, so the top stays against the limit while the key is held.
      if (topAngle < -topLimit) {
        topAngle = -topLimit;
        if (top_turning.isPlaying) {
          top_stop.Play();
          top_turning.Stop();
        }
      }
      else if (topAngle > topLimit) {
        topAngle = topLimit;
        if (top_turning.isPlaying) {
          top_stop.Play();
          top_turning.Stop();
        }
      }

      // The sign of topAngle picks y and z, and x grows with its size: topAngle -30 gives (300,
      // 90, 90) and +30 gives (300, 270, 270).
      if (topAngle <= 0) {
        top_v3.x = 270 + Mathf.Abs(topAngle);
        top_v3.y = top_v3.z = 90;
      }
      else if (topAngle > 0) {
        top_v3.x = 270 + Mathf.Abs(topAngle);
        top_v3.y = top_v3.z = 270;
      }
      
      // Local angles, so the top turns relative to the hull.
      this.top.transform.localEulerAngles = top_v3;

      // TUBE
      if (go_tube_down) {
        // The tube follows the same scheme as the top: braking at twice turnDecel on reversal,
        // acceleration at turnAccel up to 30 degrees per second, and stop sounds on release.
        if (tubeTurnDir == 1) {
          // Up -> Down so slow it down a bit.
          if (tubeTurnSpeed > 0) {
            tubeTurnSpeed -= turnDecel * 2f * Time.deltaTime;
            if (tubeTurnSpeed <= 0) {
              tubeTurnSpeed = 0;
              tubeTurnDir = 0;
            }
          }
        }
        else {
          // The start sound plays only when the direction changes.
          if (tubeTurnDir != -1) {
            tube_start.Play();
            if (!tube_turning.isPlaying) {
              tube_turning.Play();
            }
          }
          tubeTurnDir = -1;
          // Down is the negative direction, toward tubeDownLimit.
          if (tubeTurnSpeed > -maxTurnSpeed) {
            tubeTurnSpeed -= turnAccel * Time.deltaTime;
            if (tubeTurnSpeed <= -maxTurnSpeed) {
              tubeTurnSpeed = -maxTurnSpeed;
            }
          }
        }
      }
      else if (go_tube_up) {
        if (tubeTurnDir == -1) {
          // Down -> Up so slow it down a bit.
          if (tubeTurnSpeed < 0) {
            tubeTurnSpeed += turnDecel * 2f * Time.deltaTime;
           
            if (tubeTurnSpeed >= 0) {
              tubeTurnSpeed = 0;
              tubeTurnDir = 0;
            }
          }
        }
        else {
          if (tubeTurnDir != 1) {
            tube_start.Play();
            if (!tube_turning.isPlaying) {
              tube_turning.Play();
            }
          }
          tubeTurnDir = 1;
          if (tubeTurnSpeed < maxTurnSpeed) {
            tubeTurnSpeed += turnAccel * Time.deltaTime;
            if (tubeTurnSpeed >= maxTurnSpeed) {
              tubeTurnSpeed = maxTurnSpeed;
            }
          }
        }
      }
      else {
        // With no tube key held, the turning loop gives way to the stop sound at once, while the
        // speed brakes to zero.
        if (tubeTurnDir != 0) {
          if (tube_turning.isPlaying) {
            tube_stop.Play();
            tube_turning.Stop();
          }
          if (tubeTurnDir == -1) {
            if (tubeTurnSpeed < 0) {
              tubeTurnSpeed += turnDecel * 2f * Time.deltaTime;
              
              if (tubeTurnSpeed >= 0) {
                tubeTurnSpeed = 0;
                tubeTurnDir = 0;
              }
            }
          }
          else if (tubeTurnDir == 1 && tubeTurnSpeed > 0) {
            tubeTurnSpeed -= turnDecel * 2f * Time.deltaTime;
          
            if (tubeTurnSpeed <= 0) {
              tubeTurnSpeed = 0;
              tubeTurnDir = 0;
            }
          }
        }
      }

      // At full speed, the 60 degrees between 270 and 330 take 2 s.
      tubeAngle += tubeTurnSpeed * Time.deltaTime;
      
      // At the limits the angle is clamped and the turning sound gives way to the stop sound, the
      // same as for the top.
      if (tubeAngle < tubeDownLimit) {
        tubeAngle = tubeDownLimit;
        if (tube_turning.isPlaying) {
          tube_stop.Play();
          tube_turning.Stop();
        }
      }
      else if (tubeAngle > tubeUpLimit) {
        tubeAngle = tubeUpLimit;
        if (tube_turning.isPlaying) {
          tube_stop.Play();
          tube_turning.Stop();
        }
      }
      
      // Only pitch changes; y and z keep the (180, 0) that init set.
      this.tube_v3.x = this.tubeAngle;
      this.tube.transform.localEulerAngles = this.tube_v3;
    }

    /// <summary>
    /// Set by respawn on a dropped-in replacement, and cleared by FixedUpdate when the landing
    /// sound plays.
    /// </summary>
    public bool fallDown = false;
    /// <summary>
    /// Makes sure the reload sound plays once per reload; it is cleared by each shot.
    /// </summary>
    private bool reloadSndPlayed = false;

    /// <summary>
    /// Physics step: moves and rotates the Rigidbody by the speeds that Update computed, plays the
    /// landing sound for dropped tanks, and handles falling into water in two stages: a splash
    /// below y 0, then death below y -1.
    /// </summary>
    void FixedUpdate() {
      // Only tanks that went through init move; placed is false after Awake.
      if (!this.placed) {
        return;
      }
      
      // Movement is along the transform's up axis, scaled by the signed speed, so a negative speed
      // moves the tank backward along the same axis.
      rb.MovePosition(rb.position + this.transform.up * Time.fixedDeltaTime * speed);
      // The turn is applied as a rotation about local z, of turnSpeed degrees per second.
      rb.MoveRotation(rb.rotation * Quaternion.Euler(0, 0, Time.fixedDeltaTime * this.turnSpeed));
      
      // A dropped respawn starts near 7.2 and plays the landing sound once, when it first falls
      // below 1.6.
      if (this.fallDown) {
        if (this.rb.position.y < 1.6f) {
          this.tank_hit_ground.Play();
          this.fallDown = false;
        }
      }
      
      // The first step below y 0 only adds a splash at the surface (y 0.1) and marks the tank as
      // in the water; death waits for the check below on later steps.
      if (!this.fellIntoWater && this.rb.position.y < 0f) {
        this.tmpv3 = this.rb.position;
        this.tmpv3.y = 0.1f;
        
        tmp_go = Pool.pools[Pool.WATER_SPLASHES_TANKS_IDX].pool.Pop() as GameObject;
        tmp_go.transform.position = this.tmpv3;
        tmp_go.SetActive(true);
        
        // Once set, the splash never repeats, and died passes this on so the death camera treats
        // the hero as sunk, not hit.
        this.fellIntoWater = true;
        return;
      }
      
      // If fell into water, die once the tank has sunk far enough.
      if (this.fellIntoWater) {
        // -1f to be safe on case if any of the tank's wheels are still on Ground of level whilst fell on water.
        if (this.rb.position.y < -1f) {
          // Sinking below -1 ends the tank through the same died path as an explosion, without a
          // broken model.
          this.died();
        }
      }
    }
    
  }
}

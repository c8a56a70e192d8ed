/*
 * Moves the main camera around the player's tank between four views and adds an angular shake on
 * top. Each view change is a 0.5-second SmoothStep blend of position and Euler angles, advanced
 * one frame at a time by the modeN methods. These methods share the start, current and target
 * scratch fields, so only one blend can run at a time; each returns true once it finishes. Update
 * decides what drives the camera on each frame: a held instant overview that blends back to the
 * previous mode on release, a mode requested through doMode, sideline following, or movement shake
 * in the tank-attached views. Shake arms an oscillation that shakeCam then plays around the angle
 * saved when it started.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using SYSALIN;

namespace SYSALIN
{
	public class CameraGameplay : MonoBehaviour
	{
		/// <summary>
		/// The static fields are shared with other code. mode holds the settled view (1 close, 2
		/// default, 3 sideline, 4 overview) and changes only when a blend finishes.
		/// </summary>
		public static Camera mainCam;
		public static Tank tank;
		public static int mode;
		/// <summary>
		/// A false modeNinitialized makes the next modeN call capture a fresh start pose.
		/// modePhase1 and modePhase2 mark that position and rotation have reached their targets,
		/// and all four blends share them.
		/// </summary>
		public bool mode1initialized, mode2initialized, mode3initialized, mode4initialized, modePhase1, modePhase2;
		/// <summary>
		/// These offsets are in the turret's local frame: they are rotated by tank.top's rotation
		/// before being added to its position.
		/// </summary>
		private Vector3 mode1Pos = new Vector3(0, 0.5f, -1.6f);
		private Vector3 mode2Pos = new Vector3(0, 1f, -3.6f);
		/// <summary>
		/// Target angles for the sideline view. Side B is yawed 180 degrees so it looks back along
		/// z from the far end.
		/// </summary>
		private Vector3 mode3EulerSideA = new Vector3(10, 0, 0);
		private Vector3 mode3EulerSideB = new Vector3(10, 180, 0);
		/// <summary>
		/// Overview pitch is 30 degrees on both sides; mode4 replaces the yaw with 90 or 270.
		/// </summary>
		private Vector3 mode4EulerSideA = new Vector3(10f+20, 0, 0);
		private Vector3 mode4EulerSideB = new Vector3(10f+20, 0, 0);
		private float initialOffsetY, initialOffsetZ, offsetY, offsetZ;
		private float startTime;
		private float tmpf;
		private bool tmpb;
		/// <summary>
		/// tmpv3 and tmpv3_2 hold the blend's target position and target Euler angles; correctEuler
		/// reads and adjusts tmpv3_2 together with curEuler. startPos and startEuler are the blend
		/// origin captured at initialization.
		/// </summary>
		private Vector3 tmpv3, tmpv3_2, curPos, curEuler, startPos, startEuler;
		public Quaternion tmpq, curq, startq;
		private Vector3 mode3PosSideA, mode3PosSideB;
		private float mode3Speed;
		private int mode3_state;
		private Vector3 mode3CurPos;
		private bool mode3_follow;
		private Vector3 mode4PosSideA, mode4PosSideB;
		/// <summary>
		/// Chooses which z end of the map the sideline and overview views use. It is read when a
		/// mode 3 or 4 blend starts and by sideline following.
		/// </summary>
		public static bool sideA = true;
		private bool doShakeX, doShakeZ;
		private float curShakeSizeX, shakeSizeX, shakeSizeXreduction;
		private float curShakeSizeZ, shakeSizeZ, shakeSizeZreduction;
		private float shakeSpeedX, shakeSpeedZ;
		private bool shakeXLeft, shakeZLeft;
		private float shakeSavedAngleX, shakeSavedAngleZ;
		/// <summary>
		/// Set when an instant overview is entered and cleared once the return blend has been
		/// prepared, so each of those set-up steps runs once per press and release.
		/// </summary>
		private bool reinitialize;
		/// <summary>
		/// The controls component holds the overview flag true while its button is down. doMode
		/// sets a controller_modeN flag, and the matching blend clears it when it completes.
		/// </summary>
		public bool controller_InstantOverview;
		public bool controller_mode1, controller_mode2, controller_mode3, controller_mode4;
		private bool executing_mode;
		private bool shakeSlowDown;
		public bool death_mode;
		public Tank collidedWithTank;
		private bool goLeft;

	    void Awake()
		{
			// Registers this instance with Tank and detaches the camera, so the camera starts in
			// world space.
			Tank.cg = this;
			controller_InstantOverview = controller_mode1 = controller_mode2 = controller_mode3 = controller_mode4 = reinitialize = mode3_follow = executing_mode = false;
			mainCam = Camera.main;
			detach ();
			mode1initialized = mode2initialized = mode3initialized = mode4initialized = modePhase1 = modePhase2 = false;
			// Sideline spots sit 5.6 units in from either z end. Overview spots sit a quarter of
			// the map's depth in from the far and near ends. The x of each is overwritten when a
			// blend starts.
			mode3PosSideA = new Vector3(0, 4, 5.6f);
			mode3PosSideB = new Vector3(0, 4, Gameplay.mapSize.z-5.6f);
			mode4PosSideA = new Vector3(0, Gameplay.mapCamMode4Y, 3 * Gameplay.mapSize.z / 4);
			mode4PosSideB = new Vector3(0, Gameplay.mapCamMode4Y, Gameplay.mapSize.z / 4);
			doShakeX = doShakeZ = false;
			shakeSlowDown = false;
			shakeXLeft = shakeZLeft = false;
			// Random initial gaps of 0.1 to 0.5 s before the first movement shake on each axis.
			shakePauseX = UnityEngine.Random.Range (0.1f, 0.5f);
			shakePauseZ = UnityEngine.Random.Range (0.1f, 0.5f);
			startTimeShakeX = startTimeShakeZ = Time.time;
			instant_overview = false;
			// -1 means no mode is waiting to be restored after an instant overview.
			prevMode = -1;
		}

		void Start()
		{
			// Starts attached to the turret in mode 2, which needs the static tank to be set
			// before Start runs.
			mode = 2;
			mainCam.transform.parent = tank.top.transform;
			mainCam.transform.position = tank.top.transform.position + tank.top.transform.rotation * mode2Pos;
			mainCam.transform.rotation = tank.top.transform.rotation;
		}

		public static void Reset()
		{
		
		}
	
		public static void detach()
		{
			mainCam.transform.parent = null;
		}
	
		/// <summary>
		/// Explosion shakes also lose a fifth of their speed at each swing end, so they slow as
		/// they fade. shakeCam clears shakeSlowDown once both axes have stopped.
		/// </summary>
		public void explosionShake (float multiplierX, float multiplierZ)
		{
			shakeSlowDown = true;
			Shake(multiplierX, multiplierZ);
		}

		private float shakePauseX, shakePauseZ;
		private float startTimeShakeX, startTimeShakeZ;
		/// <summary>
		/// Arms a shake on each axis whose multiplier is non-zero. A random amplitude of 0.1 to
		/// 0.15 times the multiplier replaces the running one only if it is larger, so a weaker
		/// shake never cuts a stronger one short. Amplitude and per-swing loss both scale with the
		/// multiplier, so a shake lasts about 5 to 8 swings. With multiplier 2, the amplitude is
		/// 0.2 to 0.3 degrees, it loses 0.04 per swing, and it moves at 2 to 6 degrees per second.
		/// </summary>
		public void Shake(float multiplierX, float multiplierZ)
		{
			if (multiplierX != 0)
			{
				tmpf = UnityEngine.Random.Range (0.1f, 0.15f) * multiplierX;
				if (tmpf  > shakeSizeX)
				{
					shakeSizeX = tmpf;
					shakeSizeXreduction = 0.02f * multiplierX;
					shakeSpeedX = UnityEngine.Random.Range(1f, 3f) * multiplierX;
					shakeXLeft = !shakeXLeft;
					// Only a fresh shake resets the offset and saves the base angle. A running
					// shake keeps its old base, because the current angle already includes an
					// offset.
					if (!doShakeX)
					{
						curShakeSizeX = 0;
						shakeSavedAngleX = mainCam.transform.localEulerAngles.x;
					}
					doShakeX = true;
				}
			}
			if (multiplierZ != 0)
			{
				tmpf = UnityEngine.Random.Range (0.1f, 0.15f) * multiplierZ;
				if (tmpf > shakeSizeZ)
				{
					shakeSizeZ = tmpf;
					shakeSizeZreduction = 0.02f * multiplierZ;
					shakeSpeedZ = UnityEngine.Random.Range(1f, 3f) * multiplierZ;
					shakeZLeft = !shakeZLeft;
					if (!doShakeZ)
					{
						curShakeSizeZ = 0;
						shakeSavedAngleZ = mainCam.transform.localEulerAngles.z;
					}
					doShakeZ = true;
				}
			}
		}


		/// <summary>
		/// The branches are exclusive and tried in priority order: instant overview, its return
		/// blend, a requested mode change, sideline following, then movement shake. shakeCam runs
		/// after any of them while a shake is active.
		/// </summary>
		void Update ()
		{
			if (tank != null)
			{
				if (controller_InstantOverview && mode != 4)
				{
					// Runs on the first frame of a press, or when the button is pressed again
					// while the return blend is still running. In both cases mode still holds the
					// last settled view, because the overview blend never changes mode while the
					// button is held.
					if (!instant_overview || !reinitialize)
					{
						mode4initialized = false;
						prevMode = mode;
						instant_overview = true;
						doShakeX = doShakeZ = false;
						shakeSizeX = shakeSizeZ = 0;
						reinitialize = true;
					}
					mode4 ();
				}
				else if (!controller_InstantOverview && instant_overview)
				{
					// On the first frame after release, resets the previous mode's blend so it
					// starts from the overview pose. The blend is then called each frame until it
					// reports completion.
					if (reinitialize)
					{
						if (prevMode == 1)
							mode1initialized = false;
						else if (prevMode == 2)
							mode2initialized = false;
						else if (prevMode == 3)
							mode3initialized = false;
						mode4initialized = false;
						shakeSizeX = shakeSizeZ = 0;
						reinitialize = false;
					}
					tmpb = false;
					if (prevMode == 1)
						tmpb = mode1 ();
					else if (prevMode == 2)
						tmpb = mode2 ();
					else if (prevMode == 3)
						tmpb = mode3 ();
					if (tmpb)
					{
						prevMode = -1;
						instant_overview = false;
					}
				}
				else if (executing_mode)
				{
					// Only the requested mode's flag is set, so exactly one blend runs; that blend
					// clears executing_mode itself when done.
					if (controller_mode1 && mode != 1)
						mode1 ();
					else if (controller_mode2 && mode != 2)
						mode2 ();
					else if (controller_mode3 && mode != 3)
						mode3 ();
					else if (controller_mode4 && mode != 4)
						mode4 ();
				}
				else if (mode3_follow)
				{
					if (sideA)
						mode3CurPos = mode3PosSideA;
					else
						mode3CurPos = mode3PosSideB;
					// Keeps the camera at its fixed sideline height and depth while tracking the
					// tank's x. Within mapSizeReduction.x of either x edge, the camera stays put
					// instead of following.
					mode3CurPos.x = tank.transform.position.x;
					if (mode3CurPos.x < Gameplay.mapSize.x - Gameplay.mapSizeReduction.x && mode3CurPos.x > Gameplay.mapSizeReduction.x)
						mainCam.transform.position = mode3CurPos;
				}
				else if (!executing_mode)
				{
					if (mode == 1 || mode == 2)
					{
						// While the tank moves in the attached views, each axis gets a new shake
						// after a random 0.1 to 0.5 s pause, scaled by half the speed. Shake
						// ignores it if a larger shake is still running.
						if (tank.speed != 0)
						{
							if (Time.time - startTimeShakeX > shakePauseX)
							{
								Shake (0.5f * Mathf.Abs (tank.speed), 0);
								shakePauseX = UnityEngine.Random.Range (0.1f, 0.5f);
								startTimeShakeX = Time.time;
							}
							if (Time.time - startTimeShakeZ > shakePauseZ)
							{
								Shake (0, 0.5f * Mathf.Abs (tank.speed));
								shakePauseZ = UnityEngine.Random.Range (0.1f, 0.5f);
								startTimeShakeZ = Time.time;
							}
						}
					}
				}
				if (doShakeX || doShakeZ)
					shakeCam ();
			}
		}

		/// <summary>
		/// Starts a blend to the given mode unless a blend is already running or the camera has
		/// already settled there. Sideline following and any shake stop so neither fights the
		/// blend. The mode's initialized flag is cleared so the blend captures the current pose as
		/// its start.
		/// </summary>
		public void doMode (int mode)
		{
			if (executing_mode || CameraGameplay.mode == mode)
				return;
			executing_mode = true;
			mode3_follow = doShakeX = doShakeZ = false;
			if (mode == 1)
			{
				controller_mode1 = true;
				mode1initialized = false;
			}
			else if (mode == 2)
			{
				controller_mode2 = true;
				mode2initialized = false;
			} 
			else if (mode == 3)
			{
					controller_mode3 = true;
					mode3initialized = false;
			} 
			else if (mode == 4)
			{
				controller_mode4 = true;
				mode4initialized = false;
			}
		}

		/// <summary>
		/// Brings each axis of the target (tmpv3_2) and current (curEuler) angles within 180
		/// degrees of each other by taking 360 off whichever is above 180, so SmoothStep turns the
		/// short way. For example, current 350 and target 10 differ by 340, so current becomes -10
		/// and the blend turns 20 degrees instead of 340.
		/// </summary>
		private void correctEuler ()
		{
			if (Mathf.Abs (tmpv3_2.x - curEuler.x) > 180)
			{
				if (tmpv3_2.x > 180)
					tmpv3_2.x -= 360;
				else if (curEuler.x > 180)
					curEuler.x -= 360;
			}
			if (Mathf.Abs (tmpv3_2.y - curEuler.y) > 180)
			{
				if (tmpv3_2.y > 180)
					tmpv3_2.y -= 360;
				else if (curEuler.y > 180)
					curEuler.y -= 360;
			}
			if (Mathf.Abs (tmpv3_2.z - curEuler.z) > 180)
			{
				if (tmpv3_2.z > 180)
					tmpv3_2.z -= 360;
				else if (curEuler.z > 180)
					curEuler.z -= 360;
			}
		}

		private bool instant_overview;
		private int prevMode;

		/// <summary>
		/// Blends the camera to the close view behind the turret over 0.5 s. The target is
		/// recomputed from the turret every frame, so the blend follows a moving tank.
		/// Mathf.SmoothStep clamps its time at 1, so after 0.5 s each value equals its target and
		/// its phase ends. On completion the camera snaps to the exact offset and rotation, mode
		/// becomes 1, and the request flags clear.
		/// </summary>
		public bool mode1 ()
		{
			if (!mode1initialized)
			{
				startTime = Time.time;
				mainCam.transform.parent = tank.top.transform;
				curPos = startPos = mainCam.transform.position;
				curEuler = mainCam.transform.eulerAngles;
				tmpv3_2 = tank.top.transform.eulerAngles;
				correctEuler ();
				startEuler = curEuler;
				modePhase1 = modePhase2 = false;
				mode1initialized = true;
			}
			tmpv3 = tank.top.transform.position + tank.top.transform.rotation * mode1Pos;
			tmpv3_2 = tank.top.transform.eulerAngles;
			// Corrected again every frame because the turret's angles can wrap past 0 or 360 as it
			// turns.
			correctEuler ();
			// Position and rotation finish independently; a finished phase is skipped while the
			// other one completes.
			if (!modePhase1 && curPos != tmpv3)
			{
				tmpf = Time.time - startTime;
				curPos.x = Mathf.SmoothStep (startPos.x, tmpv3.x, tmpf/0.5f);
				curPos.y = Mathf.SmoothStep (startPos.y, tmpv3.y, tmpf/0.5f);
				curPos.z = Mathf.SmoothStep (startPos.z, tmpv3.z, tmpf/0.5f);
				mainCam.transform.position = curPos;
				if (curPos == tmpv3)
					modePhase1 = true;
			} 
			else {
				modePhase1 = true;
			}

			if (!modePhase2 && curEuler != tmpv3_2)
			{
				tmpf = Time.time - startTime;
				curEuler.x = Mathf.SmoothStep (startEuler.x, tmpv3_2.x, tmpf/0.5f);
				curEuler.y = Mathf.SmoothStep (startEuler.y, tmpv3_2.y, tmpf/0.5f);
				curEuler.z = Mathf.SmoothStep (startEuler.z, tmpv3_2.z, tmpf/0.5f);
				mainCam.transform.eulerAngles = curEuler;
				if (curEuler == tmpv3_2)
					modePhase2 = true;
			} 
			else {
				modePhase2 = true;
			}
			if (modePhase1 && modePhase2)
			{
				mode1initialized = false;
				mainCam.transform.position = tank.top.transform.position + tank.top.transform.rotation * mode1Pos;
				mainCam.transform.rotation = tank.top.transform.rotation;
				mode = 1;
				executing_mode = controller_mode1 = false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Same blend as mode1, but to the default offset mode2Pos; on completion mode becomes 2.
		/// </summary>
		public bool mode2 ()
		{
			if (!mode2initialized)
			{
				startTime = Time.time;
				mainCam.transform.parent = tank.top.transform;
				curPos = startPos = mainCam.transform.position;
				curEuler = mainCam.transform.eulerAngles;
				tmpv3_2 = tank.top.transform.eulerAngles;
				correctEuler ();
				startEuler = curEuler;
				modePhase1 = modePhase2 = false;
				mode2initialized = true;
			}
			tmpv3 = tank.top.transform.position + tank.top.transform.rotation * mode2Pos;
			tmpv3_2 = tank.top.transform.eulerAngles;
			correctEuler ();
			if (!modePhase1 && curPos != tmpv3)
			{
				tmpf = Time.time - startTime;
				curPos.x = Mathf.SmoothStep (startPos.x, tmpv3.x, tmpf/0.5f);
				curPos.y = Mathf.SmoothStep (startPos.y, tmpv3.y, tmpf/0.5f);
				curPos.z = Mathf.SmoothStep (startPos.z, tmpv3.z, tmpf/0.5f);
				mainCam.transform.position = curPos;
				if (curPos == tmpv3)
					modePhase1 = true;
			} 
			else {
				modePhase1 = true;
			}

			if (!modePhase2 && curEuler != tmpv3_2)
			{
				tmpf = Time.time - startTime;
				curEuler.x = Mathf.SmoothStep (startEuler.x, tmpv3_2.x, tmpf/0.5f);
				curEuler.y = Mathf.SmoothStep (startEuler.y, tmpv3_2.y, tmpf/0.5f);
				curEuler.z = Mathf.SmoothStep (startEuler.z, tmpv3_2.z, tmpf/0.5f);
				mainCam.transform.eulerAngles = curEuler;
				if (curEuler == tmpv3_2)
					modePhase2 = true;
			} 
			else {
				modePhase2 = true;
			}
			if (modePhase1 && modePhase2)
			{
				mode2initialized = false;
				mainCam.transform.position = tank.top.transform.position + tank.top.transform.rotation * mode2Pos;
				mainCam.transform.rotation = tank.top.transform.rotation;
				mode = 2;
				executing_mode = controller_mode2 = false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Blends the detached camera to the sideline spot at the current sideA end. The height,
		/// depth and angles are fixed at initialization, while x is set to the tank's x every
		/// frame. On completion it hands the camera to the sideline-follow branch in Update.
		/// </summary>
		public bool mode3 ()
		{
			if (!mode3initialized)
			{
				mode3_follow = false;
				startTime = Time.time;
				detach ();
				startPos = curPos = mainCam.transform.position;
				curEuler = mainCam.transform.eulerAngles;
				if (sideA)
				{
					tmpv3 = mode3PosSideA;
					tmpv3_2 = mode3EulerSideA;
				}
				else
				{
					tmpv3 = mode3PosSideB;
					tmpv3_2 = mode3EulerSideB;
				}
				correctEuler ();
				startEuler = curEuler;
				modePhase1 = modePhase2 = false;
				mode3initialized = true;
			}
			tmpv3.x = tank.transform.position.x;
			if (!modePhase1 && curPos != tmpv3)
			{
				tmpf = Time.time - startTime;
				curPos.x = Mathf.SmoothStep (startPos.x, tmpv3.x, tmpf/0.5f);
				curPos.y = Mathf.SmoothStep (startPos.y, tmpv3.y, tmpf/0.5f);
				curPos.z = Mathf.SmoothStep (startPos.z, tmpv3.z, tmpf/0.5f);
				mainCam.transform.position = curPos;
				if (curPos == tmpv3)
					modePhase1 = true;
			} 
			else {
				modePhase1 = true;
			}
			
			if (!modePhase2 && curEuler != tmpv3_2)
			{
				tmpf = Time.time - startTime;
				curEuler.x = Mathf.SmoothStep (startEuler.x, tmpv3_2.x, tmpf/0.5f);
				curEuler.y = Mathf.SmoothStep (startEuler.y, tmpv3_2.y, tmpf/0.5f);
				curEuler.z = Mathf.SmoothStep (startEuler.z, tmpv3_2.z, tmpf/0.5f);
				mainCam.transform.eulerAngles = curEuler;
				if (curEuler == tmpv3_2)
					modePhase2 = true;
			} 
			else {
				modePhase2 = true;
			}
			if (modePhase1 && modePhase2)
			{
				mode3initialized = false;
				mode3Speed = 0;
				mode3_state = 0;
				mode = 3;
				executing_mode = controller_mode3 = false;
				mode3_follow = true;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Blends the detached camera to a fixed overview spot near the x edge on the tank's half
		/// of the map. While the instant overview is held, it returns true without settling,
		/// leaving mode and mode4initialized untouched. Repeated calls therefore keep the finished
		/// pose, and the previous mode can still be restored.
		/// </summary>
		public bool mode4 ()
		{
			if (!mode4initialized)
			{
				startTime = Time.time;
				detach ();
				startPos = curPos = mainCam.transform.position;
				curEuler = mainCam.transform.eulerAngles;
				if (sideA)
				{
					tmpv3 = mode4PosSideA;
					tmpv3_2 = mode4EulerSideA;
				}
				else
				{
					tmpv3 = mode4PosSideB;
					tmpv3_2 = mode4EulerSideB;
				}
				// Example: with mapSize.x 40 and mapSizeReduction.x 4, a tank at x 12 puts the
				// camera at x 1, yawed 90 to look toward +x. A tank at x 30 puts it at x 39, yawed
				// 270 to look toward -x.
				if (tank.transform.position.x < Gameplay.mapSize.x / 2)
				{
					tmpv3.x = Gameplay.mapSizeReduction.x / 4;
					tmpv3_2.y = 90;
				}
				else
				{
					tmpv3.x = Gameplay.mapSize.x - Gameplay.mapSizeReduction.x / 4;
					tmpv3_2.y = 270;
				}
				correctEuler ();
				startEuler = curEuler;
				modePhase1 = modePhase2 = false;
				mode4initialized = true;
			}
			if (!modePhase1 && curPos != tmpv3)
			{
				tmpf = Time.time - startTime;
				curPos.x = Mathf.SmoothStep (startPos.x, tmpv3.x, tmpf/0.5f);
				curPos.y = Mathf.SmoothStep (startPos.y, tmpv3.y, tmpf/0.5f);
				curPos.z = Mathf.SmoothStep (startPos.z, tmpv3.z, tmpf/0.5f);
				mainCam.transform.position = curPos;
				if (curPos == tmpv3)
					modePhase1 = true;
			} 
			else {
				modePhase1 = true;
			}
			
			if (!modePhase2 && curEuler != tmpv3_2)
			{
				tmpf = Time.time - startTime;
				curEuler.x = Mathf.SmoothStep (startEuler.x, tmpv3_2.x, tmpf/0.5f);
				curEuler.y = Mathf.SmoothStep (startEuler.y, tmpv3_2.y, tmpf/0.5f);
				curEuler.z = Mathf.SmoothStep (startEuler.z, tmpv3_2.z, tmpf/0.5f);
				mainCam.transform.eulerAngles = curEuler;
				if (curEuler == tmpv3_2)
					modePhase2 = true;
			} 
			else {
				modePhase2 = true;
			}
			if (modePhase1 && modePhase2)
			{
				if (!controller_InstantOverview)
				{
					mode = 4;
					mode4initialized = false;
					executing_mode = controller_mode4 = false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves each active axis's offset toward its swing limit at shakeSpeed degrees per second.
		/// On reaching the limit, the axis reverses, its limit shrinks by the reduction, and
		/// explosion shakes keep four fifths of their speed. An axis stops after its limit has been
		/// clamped to zero. The written angle is the saved base plus the offset, so the shake
		/// wobbles about its starting pose instead of accumulating.
		/// </summary>
		void shakeCam ()
		{
			tmpv3 = mainCam.transform.localEulerAngles;
			if (doShakeX)
			{
				if (shakeXLeft)
				{
					curShakeSizeX -= shakeSpeedX * Time.deltaTime;
					// Example: with limit 0.3, reduction 0.04 and speed 6 under slow-down,
					// reaching -0.3 flips the direction, drops the limit to 0.26 and the speed to
					// 4.8.
					if (curShakeSizeX <= -shakeSizeX)
					{
						shakeXLeft = false;
						shakeSizeX -= shakeSizeXreduction;
						if (shakeSlowDown)
						{
							shakeSpeedX -= shakeSpeedX / 5;
						}
					}
				} else
				{
					curShakeSizeX += shakeSpeedX * Time.deltaTime;
					if (curShakeSizeX >= shakeSizeX)
					{
						shakeXLeft = true;
						shakeSizeX -= shakeSizeXreduction;
						if (shakeSlowDown)
						{
							shakeSpeedX -= shakeSpeedX / 5;
						}
					}
				}
				if (shakeSizeX == 0)
				{
					doShakeX = false;
				}
				tmpv3.x = shakeSavedAngleX + curShakeSizeX;

				if (shakeSizeX <= 0)
					shakeSizeX = 0;
			}
			if (doShakeZ)
			{
				if (shakeZLeft)
				{
					curShakeSizeZ -= shakeSpeedZ * Time.deltaTime;
					if (curShakeSizeZ <= -shakeSizeZ)
					{
						shakeZLeft = false;
						shakeSizeZ -= shakeSizeZreduction;
						if (shakeSlowDown)
						{
							shakeSpeedZ -= shakeSpeedZ / 5;
						}
					}
				} else
				{
					curShakeSizeZ += shakeSpeedZ * Time.deltaTime;
					if (curShakeSizeZ >= shakeSizeZ)
					{
						shakeZLeft = true;
						shakeSizeZ -= shakeSizeZreduction;
						if (shakeSlowDown)
						{
							shakeSpeedZ -= shakeSpeedZ / 5;
						}
					}
				}
				tmpv3.z = shakeSavedAngleZ + curShakeSizeZ;
				if (shakeSizeZ <= 0)
					shakeSizeZ = 0;
				if (shakeSizeZ == 0)
				{
					doShakeZ = false;
				}
			}
			// All three local angles are written at once; y and any inactive axis keep the values
			// read at the start.
			mainCam.transform.localEulerAngles = tmpv3;
			if (!doShakeX && !doShakeZ)
				shakeSlowDown = false;
		}
	}
}

/*
 * Runs a death camera in stages: an optional shake of the main camera, then a move of this object
 * toward watch_v3 while it turns to face it, then an orbit around that point while the game-over
 * menu is shown. Start picks the entry stage: a hit within 10 units of the watch starts a large
 * shake, and Update waits for it to end; otherwise movement starts at once. Each frame continues
 * from the speeds and direction flags stored in fields by the previous one.
 */
using UnityEngine;

namespace SYSALIN
{
	public class DeathCam : MonoBehaviour
	{
		// the position of the watch/monument
		public Vector3 watch_v3;
		
		// if this camera will be used after actually being hit
		// as we do not want to it to shake if the player dies inside closed base
		public bool wasHit;
		
		// phase1 is the shake of cam
		// phase 2 is the going to target
		private
		bool phase1,
		phase2;
		
		/// <summary>
		/// Speeds in units per second; velocityZ drives both horizontal axes and carries over
		/// between stages, so the camera coasts instead of stopping dead.
		/// </summary>
		private float
		velocityY,
		velocityZ;
		
		private Vector3 tmpv3;
		
		private float rotVelocity;
		
		// rot of cam and target rot
		private Quaternion
		curq,
		targetq;
			
		private GameObject menu;
		
		private float timePauseStart;
		private bool
		doShakeX = false,
		doShakeZ = false;
		
		/// <summary>
		/// Per-axis shake state: curShakeSize is the offset added to the saved angle, shakeSize is
		/// the amplitude of the current swing, the reduction shrinks it after each swing, and the
		/// speed is in degrees per second.
		/// </summary>
		private
		float
		curShakeSizeX,
		shakeSizeX,
		shakeSizeXreduction,
		
		curShakeSizeZ,
		shakeSizeZ,
		shakeSizeZreduction,
		
		shakeSpeedX,
		shakeSpeedZ;
		
		private bool
		shakeSlowDown = true,
		shakeXLeft, shakeZLeft;
		
		private float
		shakePauseX = 0.5f, shakePauseZ = 0.5f,
		shakeSavedAngleX, shakeSavedAngleZ,
		startTimeShakeX, startTimeShakeZ;
		
		private Camera mainCam;
		private float tmpf;
		
		/// <summary>
		/// The reached flags latch once the camera is within 5 units of the watch on that axis;
		/// plusX and plusZ keep the last direction of travel so later coasting follows it.
		/// </summary>
		private bool 
		reachedWatchXdistance, reachedWatchZdistance,
		plusZ, plusX;
		
		private bool MenuGameOverShown;

		/// <summary>
		/// Same as Shake, except the speed loses a fifth at each swing end, so the wobble slows as
		/// well as narrows.
		/// </summary>
		public void explosionShake(float multiplierX, float multiplierZ)
		{
			shakeSlowDown = true;
			Shake(multiplierX,multiplierZ);
		}
		
		public void Shake(float multiplierX, float multiplierZ)
		{
			// A new shake on an axis is taken only if its amplitude beats the one still running;
			// with multiplier 20 the amplitude is 2.4 degrees and the speed 60 degrees per second.
			if(multiplierX != 0f)
			{
				tmpf = 0.12f*multiplierX;
				
				if(tmpf > shakeSizeX)
				{
					shakeSizeX = tmpf;
					shakeSizeXreduction = 0.25f;
					
					shakeSpeedX = 3f*multiplierX;
					
					// Flipping the direction makes a new shake reverse the current swing.
					shakeXLeft = !shakeXLeft;
					// The base angle is captured only when the axis was idle, so overlapping
					// shakes keep swinging around the first saved angle.
					if(!doShakeX)
					{
						curShakeSizeX = 0f;
						shakeSavedAngleX = mainCam.transform.localEulerAngles.x;
					}
					doShakeX = true;
				}
			}
			if(multiplierZ != 0f)
			{
				tmpf = 0.12f*multiplierZ;
				
				if(tmpf > shakeSizeZ)
				{
					shakeSizeZ = tmpf;
					shakeSizeZreduction = 0.25f;
					
					shakeSpeedZ = 3f*multiplierZ;
					
					shakeZLeft = !shakeZLeft;
					if(!doShakeZ)
					{
						curShakeSizeZ = 0f;
						shakeSavedAngleZ = mainCam.transform.localEulerAngles.z;
					}
					doShakeZ = true;
				}
			}
		}
		
		// returns false once the camera stopped shaking
		private bool shakeCam()
		{
			// Each axis swings between minus and plus shakeSize around its saved angle, and each
			// time it reaches an end the amplitude drops by 0.25; from 2.4 that gives ten swings
			// before it clamps to zero and the axis stops.
			tmpv3 = mainCam.transform.localEulerAngles;
			
			if(doShakeX)
			{
				if(shakeXLeft)
				{
					curShakeSizeX -= shakeSpeedX*Time.deltaTime;
					if(curShakeSizeX <= -shakeSizeX)
					{
						shakeXLeft = false;
						shakeSizeX -= shakeSizeXreduction;
						
						if(shakeSlowDown) shakeSpeedX -= shakeSpeedX/5f;
					}
				}
				else
				{
					curShakeSizeX += shakeSpeedX*Time.deltaTime;
					if(curShakeSizeX >= shakeSizeX)
					{
						shakeXLeft = true;
						shakeSizeX -= shakeSizeXreduction;
						
						if(shakeSlowDown) shakeSpeedX -= shakeSpeedX/5f;
					}
				}
				
				if(shakeSizeX == 0) doShakeX = false;

				tmpv3.x = shakeSavedAngleX+curShakeSizeX;
				
				if(shakeSizeX <= 0f) shakeSizeX = 0f;
			}
			if(doShakeZ)
			{
				if(shakeZLeft)
				{
					curShakeSizeZ -= shakeSpeedZ*Time.deltaTime;
					if(curShakeSizeZ <= -shakeSizeZ)
					{
						shakeZLeft = false;
						shakeSizeZ -= shakeSizeZreduction;
						
						if(shakeSlowDown) shakeSpeedZ -= shakeSpeedZ/5f;
					}
				}
				else
				{
					curShakeSizeZ += shakeSpeedZ*Time.deltaTime;
					if(curShakeSizeZ >= shakeSizeZ)
					{
						shakeZLeft = true;
						shakeSizeZ -= shakeSizeZreduction;
						
						if(shakeSlowDown) shakeSpeedZ -= shakeSpeedZ/5f;
					}
				}
				
				if(shakeSizeZ <= 0f) shakeSizeZ = 0f;
				tmpv3.z = shakeSavedAngleZ+curShakeSizeZ;
				
				if(shakeSizeZ == 0) doShakeZ = false;
			}
			
			// Idle axes keep the angle read at the top, so writing the whole vector back leaves
			// them unchanged.
			mainCam.transform.localEulerAngles = tmpv3;
			
			if(!doShakeX && !doShakeZ)
				return false;
			return true;
		}

		void Start()
		{
			MenuGameOverShown = false;
			
			phase1 = phase2 = false;
			velocityY = rotVelocity = 0f;
			
			timePauseStart = Time.time;
			
			mainCam = Camera.main;
			// Only a hit close to the watch shakes; in every other case phase1 is set at once and
			// the shake stage never runs.
			if(wasHit && Vector3.Distance(mainCam.transform.position,watch_v3) < 10f)
			{
				explosionShake(20f,20f);
			}
			else
			{
				phase1 = true;
			}
			
			reachedWatchXdistance = reachedWatchZdistance = false;
			
			menu = null;
		}

		void Update()
		{
			if(phase1)
			{
				if(phase2)
				{
					if(MenuGameOverShown == false)
					{
						MenuGameOverShown = true;
						// The flag makes the menu appear only once, on the first orbit frame.
						menu = Object.Instantiate(Gameplay.prefab_menu_gameover);
					}
					
					transform.LookAt(watch_v3);
					
					// Orbit speed grows by 10 degrees per second each second until it passes 20,
					// about two seconds in.
					if(rotVelocity < 20f)
					{
						rotVelocity += 10f*Time.deltaTime;
					}
					
					transform.RotateAround(watch_v3,Vector3.up, rotVelocity*Time.deltaTime);

					tmpv3 = transform.position;

					// Leftover approach speed bleeds off at 3 units per second while still pushing
					// along the last x and z directions.
					if(velocityZ > 0f)
					{
						if(velocityZ > 0f)
						{
							velocityZ -= 3f*Time.deltaTime;
							if(velocityZ <= 0f) velocityZ = 0f;
						}
						
						if(watch_v3.z < Gameplay.mapSize.z/2f || plusZ)
						{
							tmpv3.z += velocityZ*Time.deltaTime;
						}
						else if(watch_v3.z > Gameplay.mapSize.z/2f || !plusZ)
						{
							tmpv3.z -= velocityZ*Time.deltaTime;
						}
						if(plusX)
						{
							tmpv3.x += velocityZ*Time.deltaTime;
						}
						else
						{
							tmpv3.x -= velocityZ*Time.deltaTime;
						}
					}
					
					// Climbs toward height 5 with speed capped at 1; above that, any remaining
					// upward speed decays to zero.
					if(transform.position.y < 5f)
					{
						if(velocityY < 1f)
						{
							velocityY += 1f*Time.deltaTime;
						}
						else velocityY = 1f;
						
						tmpv3.y += velocityY*Time.deltaTime;
					}
					else
					{
						if(velocityY > 0f)
						{
							velocityY -= 1f*Time.deltaTime;
							if(velocityY <= 0f) velocityY = 0f;
							tmpv3.y += velocityY*Time.deltaTime;
						}
					}
					transform.position = tmpv3;
				}
				else
				{
					targetq = Quaternion.LookRotation(watch_v3-transform.position);
				
					transform.rotation = Quaternion.Slerp(transform.rotation,targetq,6f*Time.deltaTime);
					
					// This sets phase2, but the approach branch below clears it again in the same
					// frame, so orbiting starts only once the camera is no more than 6 units away
					// or both reach flags have latched.
					if(Quaternion.Angle(transform.rotation,targetq) < 0.1f)
					{
						phase2 = true;
					}
					
					// Too close: move in +z when the watch lies below half the map's z size,
					// otherwise in -z, with speed ramping to 2, and rise toward height 5.
					if(Vector3.Distance(watch_v3,transform.position) < 6f)
					{
						tmpv3 = transform.position;
						if(velocityZ < 2f)
						{
							velocityZ += 3f*Time.deltaTime;
							if(velocityZ >= 2f) velocityZ = 2f;
						}
						
						if(watch_v3.z < Gameplay.mapSize.z/2f)
						{
							tmpv3.z += velocityZ*Time.deltaTime;
							plusZ = true;
						}
						else
						{
							tmpv3.z -= velocityZ*Time.deltaTime;
							plusZ = false;
						}

						if(transform.position.y < 5f)
						{
							if(velocityY < 1f)
							{
								velocityY += 1f*Time.deltaTime;
							}
							else velocityY = 1f;
							
							tmpv3.y += velocityY*Time.deltaTime;
						}
						else
						{
							if(velocityY > 0f)
							{
								velocityY -= 1f*Time.deltaTime;
								if(velocityY <= 0f) velocityY = 0f;
								tmpv3.y += velocityY*Time.deltaTime;
							}
						}
						transform.position = tmpv3;
					}
					else
					{
						// Too far: move toward the watch on x and z at up to 5 units per second
						// and sink toward height 6 until both axes are within 5 units; after that
						// this branch is skipped even if the distance is still above 6.
						if(Vector3.Distance(watch_v3,transform.position) > 6f && (!reachedWatchXdistance || !reachedWatchZdistance))
						{
							phase2 = false;
					
							tmpv3 = transform.position;
							
							if(velocityZ < 5f)
							{
								velocityZ += 3f*Time.deltaTime;
								if(velocityZ >= 5f) velocityZ = 5f;
							}
							if(!reachedWatchZdistance)
							{
								if(watch_v3.z > tmpv3.z)
								{
									tmpv3.z += velocityZ*Time.deltaTime;
									plusZ = true;
									
									if(watch_v3.z - tmpv3.z < 5f)
									{
										reachedWatchZdistance = true;
									}
								}
								else
								{
									tmpv3.z -= velocityZ*Time.deltaTime;
									plusZ = false;
									
									if(tmpv3.z - watch_v3.z < 5f)
									{
										reachedWatchZdistance = true;
									}
								}
							}
							if(!reachedWatchXdistance)
							{
								if(watch_v3.x > tmpv3.x)
								{
									tmpv3.x += velocityZ*Time.deltaTime;
									plusX = true;
									
									if(watch_v3.x - tmpv3.x < 5f)
									{
										reachedWatchXdistance = true;
									}
								}
								else
								{
									tmpv3.x -= velocityZ*Time.deltaTime;
									plusX = false;
									
									if(tmpv3.x - watch_v3.x < 5f)
									{
										reachedWatchXdistance = true;
									}
								}
							}
							
							if(tmpv3.y > 6f)
							{
								if(velocityY < 2f)
								{
									velocityY += 1f*Time.deltaTime;
								}
								else velocityY = 2f;
								
								tmpv3.y -= velocityY*Time.deltaTime;
							}
							else
							{
								if(velocityY > 0f)
								{
									velocityY -= 2f*Time.deltaTime;
									if(velocityY <= 0f) velocityY = 0f;
									tmpv3.y -= velocityY*Time.deltaTime;
								}
							}
							
							if(reachedWatchXdistance && reachedWatchZdistance)
							{
								phase2 = false;
							}
							
							transform.position = tmpv3;
						}
						else
						{
							// Approach done: coast in the last recorded directions while speed
							// falls by 5 units per second.
							if(velocityZ > 0f)
							{
								tmpv3 = transform.position;
								if(velocityZ > 0f)
								{
									velocityZ -= 5f*Time.deltaTime;
									if(velocityZ <= 0f) velocityZ = 0f;
								}
								
								if(watch_v3.z < Gameplay.mapSize.z/2f || plusZ)
								{
									tmpv3.z += velocityZ*Time.deltaTime;
								}
								else if(watch_v3.z > Gameplay.mapSize.z/2f || !plusZ)
								{
									tmpv3.z -= velocityZ*Time.deltaTime;
								}
							
								if(plusX)
								{
									tmpv3.x += velocityZ*Time.deltaTime;
								}
								else
								{
									tmpv3.x -= velocityZ*Time.deltaTime;
								}
								
								transform.position = tmpv3;
							}
						}
					}
				}
			}
			else
			{
				// shakeCam runs every frame here; movement starts once both axes have stopped and
				// more than three seconds have passed since Start.
				if(!shakeCam() && Time.time-timePauseStart > 3f)
				{
					phase1 = true;
				}
			}
		}
	}
}

/*
 * Runs one pooled activity on a target object: smoothing its position, rotation or both toward a
 * goal, or calling a function each frame, then returning its own object to the pool. Callers fill
 * GOActivityData, calling setupCommon before the other setup methods, and then call init, which
 * fixes start values and the start time that Update steps from. The static stopTable, indexed by
 * relationID, lets one activity cancel others that share its ID.
 */
using UnityEngine;

namespace SYSALIN
{	
	public class GOActivity : MonoBehaviour 
	{
		public int belongsToPool;
		/// <summary>
		/// Slots 0 to 49. An activity with either stop flag holds its slot set from init until it
		/// returns to the pool; meanwhile each activity with the same ID and neither flag returns
		/// to the pool on its next update.
		/// </summary>
		public static bool[] stopTable = new bool[50];
		public static void Reset()
		{
			for(int a=0;a<50;a++)
			{
				stopTable[a] = false;
			}
		}
		public GOActivityData data;
		private float startTime;
		private bool smoothPosX, smoothPosY, smoothPosZ;
		private bool smoothRotX, smoothRotY, smoothRotZ;
		private Vector3 curPos,startPos;
		private Vector3 curRot,startRot;
		Quaternion curQ;
		Vector3 tmpv3;
		float tmpf;
		
		public GOActivity()
		{
			data = new GOActivityData();
		}

		public void init()
		{
			if(data.stopAllRelatedActivities || data.preventMultipleSameActivities)
			{
				stopTable[data.relationID] = true;
			}
			switch(data.activityType)
			{
			case ENUM_ActivityType.Pos:
			{
				if(data.runInitFunc) data.posInitFunc();
				initPos();
				break;
			}
			case ENUM_ActivityType.Rot:
			{
				initRot();
				break;
			}
			case ENUM_ActivityType.PosRot:
			{
				if(data.runInitFunc) data.posInitFunc();
				initPos();
				initRot();
				break;
			}
			}
			
			startTime = Time.time;
		}

		private void initPos()
		{
			smoothPosX = smoothPosY = smoothPosZ = false;
			
			// An offset becomes an absolute target in place: an object at (1,0,0) with offset
			// (0,2,0) gets target (1,2,0). Running init again on the same data would add the
			// offset twice.
			if(data.posIsOffset)
			{
				startPos = curPos = tmpv3 = data.go.transform.position;
				tmpv3 += data.pos;
				data.pos = tmpv3;
			}
			else
			{
				startPos = curPos = tmpv3 = data.go.transform.position;
			}

			// Axes already at the target are not smoothed and keep a value equal to it, so the
			// equality check in Update can succeed.
			if(curPos.x != data.pos.x)
			{
				smoothPosX = true;
			}
				
			if(curPos.y != data.pos.y)
			{
				smoothPosY = true;
			}
			
			if(curPos.z != data.pos.z)
			{
				smoothPosZ = true;
			}
		}
		
		private void initRot()
		{
			smoothRotX = smoothRotY = smoothRotZ = false;
			
			if(data.rotIsOffset)
			{
				// Relative mode animates from zero to the given angles and multiplies them onto
				// the rotation stored here; the other offset mode adds to eulerAngles as read, so
				// 350 plus 20 targets 370.
				if(data.rotRelativeToPrefab)
				{
					curQ = data.go.transform.rotation;
					startRot = curRot = new Vector3(0f,0f,0f);
				}
				else
				{
					startRot = curRot = tmpv3 = data.go.transform.eulerAngles;
					tmpv3 += data.euler;
					data.euler = tmpv3;
				}
			}
			else
			{
				startRot = curRot = tmpv3 = data.go.transform.eulerAngles;
			}

			if(curRot.x != data.euler.x)
			{
				smoothRotX = true;
			}

			if(curRot.y != data.euler.y)
			{
				smoothRotY = true;
			}
			
			if(curRot.z != data.euler.z)
			{
				smoothRotZ = true;
			}
		}
		
		private void Update () 
		{
			if(!data.preventMultipleSameActivities && !data.stopAllRelatedActivities)
			{
				if(stopTable[data.relationID])
				{
					returnToPool();
					return;
				}
			}
			
			switch(data.activityType)
			{
			case ENUM_ActivityType.Pos:
			{
				updatePos();
			
				// SmoothStep clamps its fraction to 1 and Vector3 equality is approximate, so this
				// holds once each smoothed axis has had its full smooth time.
				if(curPos == data.pos)
				{
					returnToPool();
				}
				break;
			}
			case ENUM_ActivityType.Rot:
			{
				updateRot();
			
				if(curRot == data.euler)
				{
					returnToPool();
				}
				break;
			}
			case ENUM_ActivityType.PosRot:
			{
				updatePos();
				updateRot();
				
				if(curPos == data.pos && curRot == data.euler)
				{
					returnToPool();
				}
				break;
			}
			case ENUM_ActivityType.FuncCall:
			{
				// The two-parameter init function is called once, on the first update, with the
				// stored offset and smooth time.
				if(data.runInitFunc)
				{
					data.runInitFunc = false;
					data.initFunc(data.initParamOffset,data.initParamSmoothTime);
				}
				// Timed calls repeat every frame until executionTime seconds have passed and their
				// result is ignored; untimed calls repeat until the function returns true, and a
				// setupFuncCall time of zero or less leaves the call untimed.
				if(data.timedFunc)
				{
					if(Time.time-startTime < data.executionTime)
					{
						data.funcToExecute();
					}
					else
					{
						returnToPool();
					}
				}
				else
				{
					if(data.funcToExecute())
					{
						returnToPool();
					}
				}
				break;
			}
			}
		}

		private void updatePos()
		{
			tmpf = Time.time - startTime;
			if(smoothPosX)
			{
				curPos.x = Mathf.SmoothStep(startPos.x, data.pos.x, tmpf/data.posSmoothTime.x);
			}
			if(smoothPosY)
			{
				curPos.y = Mathf.SmoothStep(startPos.y, data.pos.y, tmpf/data.posSmoothTime.y);
			}
			if(smoothPosZ)
			{
				curPos.z = Mathf.SmoothStep(startPos.z, data.pos.z, tmpf/data.posSmoothTime.z);
			}
			
			data.go.transform.position = curPos;
		}
		
		private void updateRot()
		{
			tmpf = Time.time - startTime;
			if(smoothRotX)
			{
				curRot.x = Mathf.SmoothStep(startRot.x, data.euler.x, tmpf/data.rotSmoothTime.x);
			}
			if(smoothRotY)
			{
				curRot.y = Mathf.SmoothStep(startRot.y, data.euler.y, tmpf/data.rotSmoothTime.y);
			}
			if(smoothRotZ)
			{
				curRot.z = Mathf.SmoothStep(startRot.z, data.euler.z, tmpf/data.rotSmoothTime.z);
			}
			
			if(!data.rotRelativeToPrefab)
			{
				data.go.transform.eulerAngles = curRot;
			}
			else
			{
				// The animated angles are put in front of the rotation captured at init, so they
				// apply about world axes on top of it.
				data.go.transform.rotation = Quaternion.Euler(curRot)*curQ;
			}
		}
		
		/// <summary>
		/// Clears the stopTable slot only if this activity set it, then deactivates the object and
		/// pushes it onto the pool chosen by belongsToPool.
		/// </summary>
		void returnToPool()
		{
			if(data.stopAllRelatedActivities || data.preventMultipleSameActivities)
			{
				stopTable[data.relationID] = false;
			}
			
			gameObject.SetActive(false);
			Pool.pools[belongsToPool].pool.Push(gameObject);
		}
	}
	
	public class GOActivityData
	{
		/// <summary>
		/// Each new data object takes the next ID; ResetCounter restarts numbering at zero, so IDs
		/// repeat after a reset.
		/// </summary>
		public static int uniqueIDCounter;
		public int uniqueID;

		public float pause;
		
		public GameObject go;
		public ENUM_ActivityType activityType;
		
		public int relationID;
		
		public bool stopAllRelatedActivities;
		
		// if multiple entries to this activity are pushed, it will be prevented
		// by setting this to true
		public bool preventMultipleSameActivities;
		
		public bool useEaseForPositionChange;
		public bool posIsOffset;
		public Vector3 pos;
		public Vector3 posSmoothTime;
		public ActivityDelegate posInitFunc;
		
		public Vector3 euler;
		public bool rotIsOffset;
		public bool rotRelativeToPrefab;
		public Vector3 rotSmoothTime;
		
		public bool runInitFunc;
		public ActivityDelegateFF initFunc;
		public float initParamOffset;
		public float initParamSmoothTime;
		
		public ActivityDelegate funcToExecute;
		public bool timedFunc;
		public float executionTime;
			
		public GOActivityData()
		{	
			uniqueID = uniqueIDCounter;
			
			setDefault();
			
			uniqueIDCounter++;
		}
		
		public static void ResetCounter()
		{
			uniqueIDCounter = 0;
		}
		
		public void setDefault()
		{
			// Offsets and relative rotation are on by default, so setupPos and setupRot values
			// count as offsets unless these flags are changed later.
			useEaseForPositionChange = posIsOffset = rotIsOffset = rotRelativeToPrefab = true;
			stopAllRelatedActivities = false;
			timedFunc = false;
			runInitFunc = false;
			preventMultipleSameActivities = false;
		}
		
		public void setupCommon(int relationID,
			ENUM_ActivityType atype,float pause, GameObject go)
		{
			// This clears the flags that setupInitFunc and setupFuncCall set, so it has to be
			// called before them.
			setDefault();
			
			this.pause = pause;
			this.relationID = relationID;
			this.activityType = atype;
			this.go = go;
		}
		
		public void setupPos(Vector3 pos, Vector3 smoothTime)
		{
			this.pos = pos;
			this.posSmoothTime = smoothTime;
		}
		public void setupInitFunc(ActivityDelegate f)
		{
			posInitFunc = f;
			
			runInitFunc = true;
		}
		public void setupFuncCall(ActivityDelegate f, float executionTime)
		{
			if(executionTime > 0f)
			{
				this.executionTime = executionTime;
				timedFunc = true;
			}
			
			funcToExecute = f;
		}
		
		public void setupInitFunc(ActivityDelegateFF f, float offset, float smoothTime)
		{
			initFunc = f;
			
			runInitFunc = true;
			initParamOffset = offset;
			initParamSmoothTime = smoothTime;
		}
		
		// e = euler angles
		public void setupRot(Vector3 e, Vector3 smoothTime)
		{
			euler = e;
			this.rotSmoothTime = smoothTime;
		}
	}
}

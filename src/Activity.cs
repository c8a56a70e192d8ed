/*
 * Declares two callback delegates and an enum of position, rotation and function-call activity
 * kinds.
 */
using UnityEngine;

namespace SYSALIN {
	public delegate void ActivityDelegateFF(float offset, float smoothTime);
	public delegate bool ActivityDelegate();
	
	public enum ENUM_ActivityType : int {
		Pos,
		Rot,
		FuncCall,
		PosRot,
		PosFunc,
		RotFunc,
		All,
	}

}

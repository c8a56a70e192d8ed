/*
 * Pairs a spawned tank's GameObject with its Tank component as one value.
 */
using UnityEngine;
namespace SYSALIN {
	public class InitialSpawnData {
		public GameObject tank_go;
		public Tank tank;
		public InitialSpawnData(GameObject tank_go, Tank tank) {
			this.tank_go = tank_go;
			this.tank = tank;
		}
	}
}

/*
 * Runs the base AI with a 15–30 second re-pick pause, doing nothing while the tank has fallen.
 */
using UnityEngine;

namespace SYSALIN
{
    public class AINormal : AIBase {

        private Tank tank;

        void Start() {
            init();
            targetPickingPause = Random.Range(15.0f, 30.0f); // abstraccion porque solo hay un AI
            shootsInFrontOfMovingEnemy = false;
            tank = GetComponent<Tank>(); 
        }

        void Update() {
            if (tank.fallDown)
                return;
            // Order matters: target first, then turret yaws, then firing.
            targetPicking();
            movements();
            firing();
        }

    }
}

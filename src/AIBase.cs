/*
 * Drives a computer-controlled tank each frame by setting the input flags of its Tank component.
 * targetPicking chooses the nearest enemy slot and a destination inside the tank's own z band.
 * movements turns the turret toward the target and runs a turn-then-drive state machine to that
 * destination. firing moves the gun tube toward an angle corrected from where the last shell
 * landed. A subclass must call init before the first frame and then call the three methods in that
 * order, because later ones read the target and yaw values the earlier ones store. The static
 * enemyTargeted counters are shared by every instance and are cleared by Reset.
 */
using UnityEngine;

namespace SYSALIN
{
    public class AIBase : MonoBehaviour {
    
        private Tank tank;

        // Pensado para cuando hay más de 3 tanques
        private int[] friends;
        private int totalFriends;
        private int totalEnemies;

        // PUBLIC
        public static int[] enemyTargeted = new int[3];

        /// <summary>
        /// Slot index of the current target in the enemy row of Tank.initialSpawnPlaces, or -1
        /// before the first pick; it also selects which enemyTargeted counter to decrement on a
        /// re-pick.
        /// </summary>
        private int targetIdx;
        private Tank target;
        private GameObject target_go;
        private Vector3 targetPos;
        private Vector3 curPos;
        private Vector3 curEuler;
        /// <summary>
        /// Time the re-pick timer counts from; it is pushed far into the future while driving, so a
        /// re-pick waits until the arrival turn has finished.
        /// </summary>
        private float targetPickingStartTime;
        private float turretStartTime;
        /// <summary>
        /// Turret yaw and the yaw toward the target, refreshed by movements and sometimes shifted
        /// by -360 so that their difference is the short way round.
        /// </summary>
        private float curTurretY, turretTargetY;
        float tmpf, tmpf2;
        private GameObject tmp_go;
        private bool turretTargetReached;

        private bool targetPicked;

        /// <summary>
        /// Holds the random x offset from the target during a pick, then is overwritten with the
        /// full distance to movementWantedPos.
        /// </summary>
        private float distanceFromTargetX;
        private float prevDistanceFromTargetX;
        private Vector3 movementWantedPos;

        private bool go_backward;
        private bool go_forward;
        private bool move_left;
        private bool move_right;
        private float amountToMove;
        private float curMoveAmount;

        // tankY es la y actual del tanque
        // wantedTankY es la y bloqueada que debería de tener para para ir a movementWantedPos
        private float tankY, prevTankY, wantedTankY;
        private bool tankYReached;
        private bool movementReached;
        /// <summary>
        /// movement_phase1 marks that the current leg's turn has been set up; movement_phase2 ends
        /// a leg, and after arrival it means the idle turn is done.
        /// </summary>
        private bool movement_phase1, movement_phase2;
        private bool forwardBackwardSwitched;
        private bool leftRightSwitched;
        private bool wrongDirectionSwitch;

        private Tank collidedWithTank;

        private float amountToTurn;
        private float curTurnAmount;

        /// <summary>
        /// -1 means no firing angle has been chosen yet, and firing then starts from a random
        /// 300–310.
        /// </summary>
        private float curFiringAngle, wantedFiringAngle;
        private bool moveTubeUp, firing_phase1;
        private float firingPause;
        private float curFiringStart;
        private bool firingDecision1;

        /// <summary>
        /// Set while the tank has left its z band and is heading back to the band centre; firing is
        /// suspended meanwhile.
        /// </summary>
        private bool ignoreLimits;

        protected float turretTime;
        protected float targetPickingPause;
        protected bool shootsInFrontOfMovingEnemy;

        /// <summary>
        /// Zeroes the three static counters, which otherwise keep the counts from every instance
        /// that has picked targets.
        /// </summary>
        public static void Reset() {
            for (int i = 0; i < 3; ++i)
                enemyTargeted[i] = 0;
        }

        protected void init() {
            targetPickingStartTime = turretStartTime = Time.time;
            targetPicked = false;
            targetIdx = -1;
            collidedWithTank = null;
            ignoreLimits = false;
            // Random.Range with ints excludes the upper bound, so this is 0 or 1: a fifty-fifty
            // choice of correction direction for an overshot shell while the angle is below 320.
            firingDecision1 = (Random.Range(0, 2) == 0) ? false : true;
            go_backward = (Random.Range(0, 1) == 0) ? false : true;
            go_forward = !go_backward;
            leftRightSwitched = forwardBackwardSwitched = move_left = move_right = false;
            moveTubeUp = firing_phase1 = false;
            firingPause = Random.Range(0.0f, 3.0f);
            wantedFiringAngle = -1.0f;
            tankYReached = false;
            // The Tank component must exist on the same object; every other method reads and
            // writes its flags through this reference.
            tank = gameObject.GetComponent<Tank>();
            tank.shell_landed = false;

            // friends
            friends = new int[2]; // como mucho va a haber tantos amigos como equipo tenga. en esta versión hay 2 amigos
            // Rows of Tank.initialSpawnPlaces are sides, row 0 for sideA and row 1 for the other,
            // with three slots each; a friend is any filled slot in the own row other than this
            // tank's pos.
            int friends_idx = 0;
            totalFriends = 0;
            for (int i = 0; i < 3; ++i) {
                if (i != tank.pos && Tank.initialSpawnPlaces[(tank.sideA ? 0 : 1), i] != null) {
                    ++totalFriends;
                    friends[friends_idx] = i;
                    ++friends_idx;
                }
            }
            totalEnemies = 0;
            for (int i = 0; i < 3; ++i) {
                // Enemies are counted from the opposite row.
                if (Tank.initialSpawnPlaces[(!tank.sideA ? 0 : 1), i] != null) {
                    ++totalEnemies;
                }
            }
        }

        protected void firing() {
            if (collidedWithTank != null || ignoreLimits) // si ya se ha chocado y hay que intentar arreglar la situación, no disparará
                return;

            // Clearing these first means fire and tube commands last only for frames in which the
            // conditions below still hold.
            tank.go_fire = tank.go_tube_up = tank.go_tube_down = false;
            if (firing_phase1 == false) {
                // First shot: there is no correction data yet, so pick a starting angle and raise
                // the tube toward it.
                if (wantedFiringAngle == -1.0f) {
                    wantedFiringAngle = Random.Range(300.0f, 310.0f);
                    firing_phase1 = true;
                    moveTubeUp = true;
                } else {
                    // While lastShellHit is zero, the angle is not touched and firing_phase1 stays
                    // false.
                    if (tank.lastShellHit != Vector3.zero) {
                        if (tank.sideA) {
                            // For sideA, a landing point with greater z than the target is past
                            // it; below 320 the direction of the change depends on
                            // firingDecision1, and at or above 320 the angle drops by 1–5.
                            if (tank.lastShellHit.z > target_go.transform.position.z) { // si el disparo ha caido por encima, dispara => tubo a la izquierda... etc
                                if (wantedFiringAngle < 320.0f && firingDecision1 == false)
                                    wantedFiringAngle -= Random.Range(1.0f, 5.0f);
                                else if (wantedFiringAngle < 320.0f && firingDecision1 == true)
                                    wantedFiringAngle += Random.Range(1.0f, 5.0f);
                                else
                                    wantedFiringAngle -= Random.Range(1.0f, 5.0f);
                            }
                            else if (tank.lastShellHit.z < target_go.transform.position.z) {
                                // Short of the target: angles above 320 drop and angles below 320
                                // rise, both moving toward 320; exactly 320 is left unchanged.
                                if (wantedFiringAngle > 320.0f)
                                    wantedFiringAngle -= Random.Range(1.0f, 5.0f);
                                else if (wantedFiringAngle < 320.0f)
                                    wantedFiringAngle += Random.Range(1.0f, 5.0f);
                            }
                        } else {
                            // The other side faces the opposite z direction, so the comparisons
                            // are mirrored while the corrections stay the same.
                            if (tank.lastShellHit.z < target_go.transform.position.z) { // si el disparo ha caido por encima, dispara => tubo a la izquierda... etc
                                if (wantedFiringAngle < 320.0f && firingDecision1 == false)
                                    wantedFiringAngle -= Random.Range(1.0f, 5.0f);
                                else if (wantedFiringAngle < 320.0f && firingDecision1 == true)
                                    wantedFiringAngle += Random.Range(1.0f, 5.0f);
                                else
                                    wantedFiringAngle -= Random.Range(1.0f, 5.0f);
                            }
                            else if (tank.lastShellHit.z > target_go.transform.position.z) {
                                if (wantedFiringAngle > 320.0f)
                                    wantedFiringAngle -= Random.Range(1.0f, 5.0f);
                                else if (wantedFiringAngle < 320.0f)
                                    wantedFiringAngle += Random.Range(1.0f, 5.0f);
                            }
                        }

                        // Choose which way to move the tube; if the angles are already equal, the
                        // previous direction is kept.
                        if (tank.tubeAngle > wantedFiringAngle)
                            moveTubeUp = false;
                        else if (tank.tubeAngle < wantedFiringAngle)
                            moveTubeUp = true;
                        // Clearing shell_landed means the next landing report, not this one, ends
                        // the aiming phase.
                        tank.shell_landed = false;

                        // Keep the goal inside the tube's travel limits.
                        if (wantedFiringAngle > Tank.tubeUpLimit)
                            wantedFiringAngle = Tank.tubeUpLimit;
                        else if (wantedFiringAngle < Tank.tubeDownLimit)
                            wantedFiringAngle = Tank.tubeDownLimit;
                        firing_phase1 = true;
                    }
                }
            } else {
                // Phase 1: move the tube until it reaches or passes the goal, then fire while the
                // turret is within 4 degrees of the target yaw; once the shell lands, phase 1 ends
                // and the next call corrects the angle.
                if (moveTubeUp) {
                    if (tank.tubeAngle >= wantedFiringAngle) {
                        if (tank.shell_landed)
                            firing_phase1 = false;
                        if (Mathf.Abs(turretTargetY - curTurretY) < 4.0f)
                            tank.go_fire = true;
                    } else {
                        tank.go_tube_up = true;
                    }
                } else {
                    if (tank.tubeAngle <= wantedFiringAngle) {
                        if (tank.shell_landed)
                            firing_phase1 = false;
                        if (Mathf.Abs(turretTargetY - curTurretY) < 4.0f)
                            tank.go_fire = true;
                    } else {
                        tank.go_tube_down = true;
                    }
                }
            }
        }

        protected void targetPicking() {
            // Re-pick once targetPickingPause seconds have passed since the timer start.
            if (Time.time - targetPickingStartTime > targetPickingPause)
                targetPicked = false;

            if (!targetPicked) {
                turretTargetReached = false;
                // Release the previous target's counter before choosing again.
                if (targetIdx != -1)
                    --enemyTargeted[targetIdx];
                // The nearest search starts at 999, so enemies farther than that are never chosen;
                // ties keep the lower slot index because the comparison is strict.
                tmpf = 999.0f;
                for (int i = 0; i < 3; ++i) {
                    // sideA tanks pick from row 1 and the others from row 0.
                    if (Tank.initialSpawnPlaces[(tank.sideA ? 1 : 0), i] != null) {
                        tmp_go = Tank.initialSpawnPlaces[(tank.sideA ? 1 : 0), i].tank_go;
                        tmpf2 = Vector3.Distance(tmp_go.transform.position, transform.position);
                        if (tmpf2 < tmpf) {
                            tmpf = tmpf2;
                            targetIdx = i;
                        }
                    }
                }
                target = Tank.initialSpawnPlaces[(tank.sideA ? 1 : 0), targetIdx].tank;
                target_go = Tank.initialSpawnPlaces[(tank.sideA ? 1 : 0), targetIdx].tank_go;
                ++enemyTargeted[targetIdx];
                targetPicked = true;
                // Aim to stand within 15 units in x of the target, clamped to the playable x
                // range. Example with mapSize.x 100 and a reduction of 10: a target at x 85 with
                // offset 10 would give 95, so the offset becomes 5 and the goal is x 90.
                distanceFromTargetX = Random.Range(-15.0f, 15.0f);
                if (target_go.transform.position.x + distanceFromTargetX >= (Gameplay.mapSize.x - Gameplay.mapSizeReduction.x))
                    distanceFromTargetX = (Gameplay.mapSize.x - Gameplay.mapSizeReduction.x) - target_go.transform.position.x;
                else if (target_go.transform.position.x + distanceFromTargetX <= Gameplay.mapSizeReduction.x)
                    distanceFromTargetX = Gameplay.mapSizeReduction.x - target_go.transform.position.x;
                movementWantedPos = transform.position;
                movementWantedPos.x = target_go.transform.position.x + distanceFromTargetX;
                // The goal z is a random point in the tank's own band, emissionSizeZ deep:
                // measured from the near edge for sideA and from the far edge for the other side.
                if (tank.sideA)
                    movementWantedPos.z = Gameplay.mapSizeReduction.z + Random.Range(0.0f, Gameplay.emissionSizeZ);
                else
                    movementWantedPos.z = (Gameplay.mapSize.z - Gameplay.mapSizeReduction.z) - Random.Range(0.0f, Gameplay.emissionSizeZ);
                distanceFromTargetX = prevDistanceFromTargetX = Vector3.Distance(transform.position, movementWantedPos);
                tankYReached = false;
                forwardBackwardSwitched = false;
                leftRightSwitched = false;
                movementReached = false;
                movement_phase1 = movement_phase2 = false;
                wrongDirectionSwitch = true;
                // Push the timer start far ahead so no re-pick happens while driving; movementTank
                // sets it back to the current time after the arrival turn.
                targetPickingStartTime = Time.time + 999.0f;
            }
        }

        protected void movements() { // los tanques nunca rotan sobre si mismos
            if (target != null) { // aiming direction
                tankY = transform.eulerAngles.y;
                if (tankY > 360.0f) // al ser AI a.k.a fresquitos, no hace falta contemplar los casos raros
                    tankY -= 360.0f;

                // Yaw of the direction from this tank to the target, in the same 0–360 range as
                // curTurretY.
                turretTargetY = Quaternion.LookRotation(target_go.transform.position - transform.position).eulerAngles.y;
                curTurretY = tank.top.transform.eulerAngles.y;
                
                // Re-arm turret tracking once the gap exceeds 4 degrees; movementTop stops at 0.5,
                // so small drifts of a moving target are ignored.
                if (Mathf.Abs(curTurretY - turretTargetY) > 4.0f)
                    turretTargetReached = false;

                // When the gap is over 180 degrees, shift one angle by -360 so the turret turns
                // the short way. Example: a target of 350 against a turret of 10 becomes -10
                // against 10, so the turret turns left 20 degrees instead of right 340.
                if (Mathf.Abs(turretTargetY - curTurretY) > 180.0f) {
                    // **|** * no sé que ostias pasa, pero vec3.lookat me devuelve valores raros a veces, entonces tengo que hacer esta trastada.

                    if (turretTargetY > 180.0f) {
                        turretTargetY -= 360.0f;
                    } else if (curTurretY > 180.0f)
                        curTurretY -= 360.0f;
                }
            }

            // Drive and turret flags are cleared every frame, so movementTop and movementTank only
            // set the ones wanted now.
            tank.go_down = tank.go_up = tank.go_left = tank.go_right = tank.go_top_left = tank.go_top_right = false;
            movementTop();
            movementTank();
        }

        /// <summary>
        /// Turns the turret toward turretTargetY one frame at a time, using the values movements
        /// computed this frame.
        /// </summary>
        private void movementTop() {
            if (turretTargetReached)
                return;
            if (curTurretY > turretTargetY)
                tank.go_top_left = true;
            else if (curTurretY < turretTargetY)
                tank.go_top_right = true;
            if (Mathf.Abs(curTurretY - turretTargetY) < 0.5f)
               turretTargetReached = true;
        }

        private void movementTank() {
            // After arrival, make a random 60–90 degree turn whose direction depends on the side
            // and the current heading, then restart the re-pick timer.
            if (movementReached) {
                if (!movement_phase1) {
                    // Resume the aim-and-fire phase with the current wantedFiringAngle instead of
                    // recomputing it.
                    firing_phase1 = true;
                    if (tank.sideA) {
                        if (tankY > 180.0f) {
                            move_right = false;
                            move_left = true;
                        } else {
                            move_right = true;
                            move_left = false;
                        }
                    } else {
                        if (tankY > 180.0f) {
                            move_right = true;
                            move_left = false;
                        } else {
                            move_right = false;
                            move_left = true;
                        }
                    }
                    amountToTurn = Random.Range(60.0f, 90.0f); 
                    curTurnAmount = 0.0f;
                    movement_phase1 = true;
                    movement_phase2 = false;
                } else {
                    // When arrival came from the band check, movement_phase1 is still true and
                    // curTurnAmount already exceeds amountToTurn from the earlier turn, so this
                    // branch finishes on its first frame.
                    if (!movement_phase2) {
                        // Turning is open loop: the angle turned is estimated from turnSpeed and
                        // frame time rather than read from the transform.
                        curTurnAmount += Mathf.Abs(tank.turnSpeed) * Time.deltaTime;
                        if (curTurnAmount >= amountToTurn) {
                            // Start the re-pick countdown only now, so targetPickingPause is
                            // measured from the end of this turn.
                            targetPickingStartTime = Time.time;
                            movement_phase2 = true;
                            ignoreLimits = false;
                        }
                        if (move_right)
                            tank.go_right = true;
                        else if (move_left)
                            tank.go_left = true;
                    }
                }
            } else {
                if (!movement_phase1) {
                    curTurnAmount = 0.0f;
                    // The heading goal is the yaw of the vector from the destination back to the
                    // tank. Example: a tankY of 30 and a goal of 100 means turning right 70
                    // degrees, about 1.4 s at a turnSpeed of 50.
                    wantedTankY = Quaternion.LookRotation(transform.position - movementWantedPos).eulerAngles.y;
                    amountToTurn = Mathf.Abs(tankY - wantedTankY);
                    if (tankY < wantedTankY) {
                        move_left = false; // **|** * no se como ponerlo mas claro. me gustaria que se viera que son dos puntos distintos.
                        move_right = true;
                    } else if (tankY > wantedTankY) {
                        move_left = true;
                        move_right = false;
                    }
                    movement_phase1 = true;
                    tankYReached = false;
                } else {
                    if (!tankYReached) {
                        curTurnAmount += Mathf.Abs(tank.turnSpeed) * Time.deltaTime;
                        if (curTurnAmount >= amountToTurn) {
                            tankYReached = true;
                            movement_phase2 = false;
                            go_backward = false;
                            go_forward = true;
                        }
                        if (move_right)
                            tank.go_right = true;
                        else if (move_left)
                            tank.go_left = true;
                    } else if (!movement_phase2) {
                        // Drive phase: keep go_up on, check the z band, steer, and stop within 1
                        // unit of the goal.
                        tmpf = Vector3.Distance(transform.position, movementWantedPos);
                        tank.go_up = true;
                        if (!ignoreLimits) {
                            if (tank.sideA) {
                                // Leaving the own z band replaces the goal with the band centre at
                                // the current x and restarts the leg with a fresh turn;
                                // ignoreLimits also pauses firing.
                                if (transform.position.z > Gameplay.mapSizeReduction.z + Gameplay.emissionSizeZ || transform.position.z < Gameplay.mapSizeReduction.z) {
                                    movementWantedPos.x = transform.position.x;
                                    movementWantedPos.z = (Gameplay.mapSizeReduction.z) + (Gameplay.emissionSizeZ) / 2.0f;
                                    ignoreLimits = true;
                                    movement_phase1 = movementReached = false;
                                }
                            } else {
                                if (transform.position.z > Gameplay.mapSize.z - (Gameplay.mapSizeReduction.z) || transform.position.z < (Gameplay.mapSize.z - Gameplay.mapSizeReduction.z) - (Gameplay.emissionSizeZ)) {
                                    movementWantedPos.x = transform.position.x;
                                    movementWantedPos.z = (Gameplay.mapSize.z - Gameplay.mapSizeReduction.z) - (Gameplay.emissionSizeZ) / 2.0f;
                                    ignoreLimits = true;
                                    movement_phase1 = movementReached = false;
                                }
                            }
                        } else {
                            // While returning, entering the band with a 1 unit margin on both
                            // edges counts as arrival.
                            if (tank.sideA) {
                                if (transform.position.z < (Gameplay.mapSizeReduction.z + Gameplay.emissionSizeZ) - 1.0f && transform.position.z > Gameplay.mapSizeReduction.z + 1.0f) {
                                    movementReached = true;
                                    ignoreLimits = false;
                                }
                            } else {
                                if (transform.position.z < (Gameplay.mapSize.z - Gameplay.mapSizeReduction.z) - 1.0f && transform.position.z > ((Gameplay.mapSize.z - Gameplay.mapSizeReduction.z) - Gameplay.emissionSizeZ) + 1.0f) {
                                    movementReached = true;
                                    ignoreLimits = false;
                                }
                            }
                        }
                        // While touching another tank, steer away from it, choosing the side from
                        // the heading and this tank's z relative to the other, instead of steering
                        // toward the goal.
                        if (collidedWithTank != null) {
                            if (transform.eulerAngles.y > 180.0f) {
                                if (transform.position.z > collidedWithTank.transform.position.z)
                                    tank.go_left = true;
                                else
                                    tank.go_right = true;
                            }
                            else {
                                if (transform.position.z > collidedWithTank.transform.position.z)
                                    tank.go_right = true;
                                else
                                    tank.go_left = true;
                            }
                        } else {
                            // Otherwise keep correcting the heading toward the goal every frame.
                            wantedTankY = Quaternion.LookRotation(transform.position - movementWantedPos).eulerAngles.y;
                            if (tankY < wantedTankY)
                                tank.go_right = true;
                            else if (tankY > wantedTankY)
                                tank.go_left = true;
                        }
                        // tmpf was measured before this frame's commands, so arrival is judged on
                        // the previous position.
                        if (tmpf <= 1.0f) {
                            movementReached = true;
                            movement_phase1 = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any object tagged tank or tank_broken counts as a colliding tank.
        /// </summary>
        private void OnCollisionEnter(Collision c) {
            if (c.gameObject.tag == "tank" || c.gameObject.tag == "tank_broken")
                collidedWithTank = c.gameObject.GetComponent<Tank>();
        }

        /// <summary>
        /// Leaving any such contact clears the reference, even if another tank is still touching.
        /// </summary>
        private void OnCollisionExit(Collision c) {
            if (c.gameObject.tag == "tank" || c.gameObject.tag == "tank_broken")
                collidedWithTank = null;
        }

    }

}

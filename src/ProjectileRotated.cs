/*
 * Drives a pooled tank shell. On the first frame after activation it plays its sound and enables
 * its trigger, and on each physics step it faces along its velocity. When it hits water, terrain,
 * a tank or a wrecked tank, it spawns a pooled effect, applies damage and returns itself to the
 * pool. Damage to a tank depends on how close the shell lands to the tank's centre, and destroying
 * a non-player tank adds score.
 */
using UnityEngine;

namespace SYSALIN {
    public class ProjectileRotated : MonoBehaviour {
	    AudioSource audio;
	    Rigidbody rb;
	    GameObject tmpgo;
	    Prefab pf;
	    public Tank tank;
	    Tank tmpt;
	    TankBroken tmpbt;
	    Collider c;
	    bool initialized;
	    float tmpf;
        void Awake () {
		    tank = null;
		    audio = GetComponent<AudioSource>();
		    rb = GetComponent<Rigidbody> ();
		    pf = GetComponent<Prefab>();
		    c = GetComponent<Collider>();
		    // The collider stays off until the first Update after activation, and backToPool turns
		    // it off again for the next use.
		    c.enabled = false;
		    initialized = false;
	    }

	    void Update () {
		    if (!initialized)
		    {
			    audio.Play();
                if (tank != null && !tank.player)
			    {
				    tank.shell_landed = true;
			    }
			    c.enabled = true;
			    initialized = true;
		    }
	    }
        void FixedUpdate() {
		    // Points the shell's forward axis along its velocity. Below y = -6 the shell is
		    // treated as lost and returned to the pool.
		    transform.LookAt(transform.position + rb.velocity.normalized);
		    if (transform.position.y < -6f)
		    {
			    backToPool();
		    }
	    }
	    void OnTriggerEnter(Collider c) 
	    {
		    if (tank != null && !tank.player)
		    {
			    // For a shell fired by a non-player tank, the hit point is recorded on that tank
			    // before the target is checked.
			    tank.lastShellHit = transform.position;
		    }
		    if (c.gameObject.tag == "water")
		    {
			    tmpgo = (GameObject) Pool.pools[Pool.WATER_SPLASHES_BULLETS_IDX].pool.Pop();
			    tmpgo.transform.position = this.transform.position;
			    tmpgo.SetActive(true);
			    backToPool();
		    } 
		    else if (c.gameObject.tag == "terrain")
		    {
			    tmpgo = (GameObject) Pool.pools[Pool.EXPLOSION_STANDARD_IDX].pool.Pop();
			    tmpgo.transform.position = this.transform.position;
			    tmpgo.SetActive(true);
			    // Camera shake grows as the blast gets nearer. A blast 3 units from the camera
			    // passes 5 and 5, and no shake is applied at 8 units or more.
			    tmpf = Vector3.Distance(CameraGameplay.mainCam.transform.position, transform.position);
			    if (tmpf < 8f)
			    {
			    	Tank.cg.explosionShake(8f-tmpf, 8f - tmpf);
		    	}
			    backToPool();
		    }
		    else if (c.gameObject.tag == "tank")
		    {
			    tmpt = c.gameObject.GetComponent<Tank>();
			    tmpgo = (GameObject) Pool.pools[Pool.EXPLOSION_MEDIUM_IDX].pool.Pop();
			    tmpgo.transform.position = this.transform.position;
			    tmpgo.SetActive(true);
			    tmpf = Vector3.Distance(CameraGameplay.mainCam.transform.position, transform.position);
			    if (tmpf < 8f)
			    {
			    	Tank.cg.explosionShake(8f-tmpf, 8f - tmpf);
		    	}
			    // The distance from the shell to the tank's centre picks the damage tier. Over 1.5
			    // takes 20 health. Over 1 up to 1.5 takes 50 and always lights the small fire. 1
			    // or less takes 100. Example: a full-health tank hit at 1.2 drops to 50 and starts
			    // burning.
			    tmpf = Vector3.Distance(transform.position, c.gameObject.transform.position);
			    if (tmpf > 1.5f)
			    {
				    tmpt.health -= 20;
				    if (tmpt.health <= 50 && !tmpt.small_fire.activeSelf)
				    {
					    tmpt.small_fire.SetActive(true);
					    tmpt.small_fire.transform.position = this.transform.position;
					    tmpt.ps_small_fire.Play();
				    }
				    tmpt.rb.AddExplosionForce(10000f*tmpf, c.gameObject.transform.position, 1f);
				    if (tmpt.player && !Gameplay.heroDied)
				    {
				    	Tank.cg.explosionShake(5, 5);
					    Gameplay.ph.oduzmi(Gameplay.gvals[1]-92);
				    }
			    }
			    else if (tmpf > 1f)
			    {
				    tmpt.health -= 50;
				    tmpt.rb.AddExplosionForce(20000f*tmpf, c.gameObject.transform.position, 1.5f);
				    if (!tmpt.small_fire.activeSelf)
				    {
					    tmpt.small_fire.SetActive(true);
					    tmpt.small_fire.transform.position = this.transform.position;
					    tmpt.ps_small_fire.Play();
				    }
				    if (tmpt.player && !Gameplay.heroDied)
				    {
				    	Tank.cg.explosionShake(7, 7);
					    Gameplay.ph.oduzmi (Gameplay.gvals[2]-311);
				    }
			    }
			    else
			    {
				    tmpt.health -= 100;
				    tmpt.rb.AddExplosionForce(50000f*tmpf, c.gameObject.transform.position, 2f);
				    if (tmpt.player && !Gameplay.heroDied)
				    {
				    	Tank.cg.explosionShake(10, 10);
					    Gameplay.ph.oduzmi (Gameplay.gvals[0]-141);
				    }
			    }
			    // Score is added only when the destroyed tank is not the player's and the hero is
			    // still alive. The tank explodes either way.
			    if (tmpt.health <= 0) {
				    tmpt.explode();
				    if (!tmpt.player && !Gameplay.heroDied) {
					    // reward score
					    Gameplay.score+=100;
					    Gameplay.ps.dodaj(Gameplay.gvals[0]-141);
					    Gameplay.UpdateHUD();
				    }
			    }
			    backToPool();
		    }
		    else if (c.gameObject.tag == "tank_broken")
		    {
			    tmpbt = c.gameObject.GetComponent<TankBroken>();
			    tmpgo = (GameObject) Pool.pools[Pool.EXPLOSION_MEDIUM_IDX].pool.Pop();
			    tmpgo.transform.position = this.transform.position;
			    tmpgo.SetActive(true);
			    tmpbt.explode();
			    backToPool();
		    }
	    }

	    public void backToPool() {
		    audio.Stop();
		    // make sure for faster pool usage
		    rb.velocity = rb.angularVelocity = Vector3.zero;
		    tank = null;
		    c.enabled = false;
		    initialized = false;
		    pf.returnToPool ();
	    }
    }
}

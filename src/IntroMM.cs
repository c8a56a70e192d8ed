using UnityEngine;

namespace SYSALIN {
    /// <summary>
    /// The main menu's intro, run by GameplayMM's activity timeline: each step is called every
    /// frame of its slot and glides the main camera from where the slot found it.
    /// </summary>
    public static class IntroMM {
        static string slot;
        static float slotStart;
        static Vector3 fromPos, fromEuler;
        static bool logoShown;
        static readonly Vector3 mapCenter = new Vector3(50f, 0f, 30f);

        public static void Init() {
            slot = null;
            logoShown = false;
            GameplayMM.introMusicStatic.Play();
        }

        static void Enter(string name) {
            if (slot == name) return;
            slot = name;
            slotStart = Time.time;
            fromPos = GameplayMM.mainCamTransform.position;
            fromEuler = GameplayMM.mainCamTransform.eulerAngles;
        }

        // Turns the short way round.
        static float EaseAngle(float from, float to, float t) {
            float d = ((to - from) % 360f + 540f) % 360f - 180f;
            return Mathf.SmoothStep(from, from + d, t);
        }

        static bool Glide(string name, float duration, Vector3 toPos, Vector3 toEuler) {
            Enter(name);
            float t = (Time.time - slotStart) / duration;
            Transform cam = GameplayMM.mainCamTransform;
            cam.position = new Vector3(Mathf.SmoothStep(fromPos.x, toPos.x, t), Mathf.SmoothStep(fromPos.y, toPos.y, t), Mathf.SmoothStep(fromPos.z, toPos.z, t));
            cam.eulerAngles = new Vector3(EaseAngle(fromEuler.x, toEuler.x, t), EaseAngle(fromEuler.y, toEuler.y, t), EaseAngle(fromEuler.z, toEuler.z, t));
            return false;
        }

        // Over the map.
        public static bool CamGlide() {
            return Glide("CamGlide", 7.5f, new Vector3(50f, 30f, 30f), new Vector3(70f, 270f, 0f));
        }

        // Past the left line (z about 12).
        public static bool CamGlideLeftTanks() {
            return Glide("CamGlideLeftTanks", 8.5f, new Vector3(30f, 3f, 5f), new Vector3(10f, 60f, 0f));
        }

        // Past the right line (z about 46).
        public static bool CamGlideRightTanks() {
            return Glide("CamGlideRightTanks", 12f, new Vector3(70f, 3f, 53f), new Vector3(10f, 240f, 0f));
        }

        // One tank of each line fires at the other while the camera watches the middle.
        public static bool ShellsCollide() {
            if (slot != "ShellsCollide") {
                GameplayMM.left_tank1.tubeAngle = GameplayMM.right_tank1.tubeAngle = 300f;
            }
            Glide("ShellsCollide", 9f, new Vector3(85f, 10f, 29f), new Vector3(20f, 270f, 0f));
            GameplayMM.left_tank1.go_fire = GameplayMM.left_tank1.firingStarted < slotStart;
            GameplayMM.right_tank1.go_fire = GameplayMM.right_tank1.firingStarted < slotStart;
            return false;
        }

        // No time limit: the logo pops once and the camera keeps circling the map.
        public static bool Infinite() {
            if (!logoShown) {
                logoShown = true;
                Object.Instantiate(GameplayMM.prefab_logo_static);
            }
            GameplayMM.mainCamTransform.RotateAround(mapCenter, Vector3.up, 5f * Time.deltaTime);
            return false;
        }
    }
}

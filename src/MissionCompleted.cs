/*
 * Runs the end-of-mission sequence from Gameplay's static state. After a five-second wait it
 * checks whether the hero died. If the hero lived, it plays the completion sound and, from the
 * next frame, advances the level, saves and shows the completion menu. If the hero died, it hands
 * off to Gameplay.SP_HeroDied. The menu button adds a SceneLoader to this GameObject that loads
 * either the main menu or the gameplay scene.
 */
using UnityEngine;
using UnityEngine.UI;
using SYSALIN;
using UnityEngine.EventSystems;

namespace SYSALIN {
    public class MissionCompleted : MonoBehaviour {
        float startTime;
        bool playedSnd;
        GameObject menu;

        void Start () {
            startTime = Time.time;
            playedSnd = false;
            menu = null;
        }

        void Update () {
            // The wait counts from Start. On the frame that sets playedSnd the else branch is
            // skipped, so the menu work begins one frame later.
            if (!playedSnd && (Time.time - startTime > 5f))
            {
                playedSnd = true;
                if (!Gameplay.heroDied)
                {
                    Gameplay.directHeroTank.removePlayer();
                    Gameplay.audio_missioncompleted.Play();
                }
            }
            else if (playedSnd) 
            {
                if (!Gameplay.heroDied)
                {
                    // menu also serves as a run-once flag. Once it exists, later frames do nothing
                    // until the button loads a scene.
                    if (menu == null)
                    {
                        Gameplay.curLevel++;
                        Gameplay.pl.dodajJedan();
                        // These checks run after curLevel and pl have both been raised by one and
                        // before health is reset, so they compare the values as they stand at
                        // mission end. Any mismatch leads to ps.dodajJedan.
                        if ((Gameplay.pl.uporedi_vrati(Gameplay.curLevel) != Gameplay.curLevel) ||
                            (Gameplay.ps.uporedi_vrati(Gameplay.score) != Gameplay.score) ||
                            (Gameplay.ph.uporedi_vrati(Gameplay.directHeroTank.health) != Gameplay.directHeroTank.health))
                            {
                                Gameplay.ps.dodajJedan();
                            }
                        // Health is reset to 100 only after the check above has read it, and
                        // before SaveGame is called.
                        Gameplay.health = Gameplay.directHeroTank.health = 100;
                        Gameplay.ph.set(Gameplay.gvals[0]-141);
                        Gameplay.SaveGame();
                        menu = Instantiate(Gameplay.prefab_menu_mission_completed);
                        Button button = menu.GetComponentInChildren<Button>();
                        EventSystem.current.SetSelectedGameObject(button.gameObject);

                        if (GlobalCfg.Status != "3")
                        {
                            // trial, show reg message
                            Text t = menu.GetComponentInChildren<Text>();
                            t.text = "<color=#00ff00>Congrats, you completed the demo level! :)</color>";
                            button.onClick.AddListener(() =>
                            {
                                // Unity runs the added SceneLoader's Start before its first
                                // Update, so setting targetScene right after AddComponent is in
                                // time. Destroy(this) removes only this component, not the
                                // GameObject carrying the loader.
                                SceneLoader sl = gameObject.AddComponent<SceneLoader>();
                                sl.targetScene = "main menu";
                                Destroy(this);
                            });
                        }
                        else 
                        {
                            // full, no reg message, go to next level
                            button.onClick.AddListener(() =>
                            {
                                SceneLoader sl = gameObject.AddComponent<SceneLoader>();
                                sl.targetScene = "gameplay";
                                Destroy(this);
                            });
                        }
                    }
                }
                else
                {
                    // When the hero died, the sequence ends here without saving and this component
                    // removes itself.
                    Gameplay.SP_HeroDied();
                    Destroy(this);
                }
            }
        }
    }
}

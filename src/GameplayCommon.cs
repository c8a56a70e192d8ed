/*
 * Toggles a pause menu with the Quit button: opening it instantiates the quit menu, sets
 * Time.timeScale to 0 and removes the camera and tank control components, and no() reverses each
 * step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYSALIN {
        
public class GameplayCommon : MonoBehaviour
{
	public static bool timeStopped = false;
	
	public static GameObject menu_quit;

	//// Start/update

	void Start() {timeStopped = false;}
	
	void Update()
	{
		if(Input.GetButtonDown("Quit"))
		{
			if(timeStopped == false)
			{
				if(!Application.isEditor)
					Cursor.visible = true;
				
				menu_quit = GameObject.Instantiate(Gameplay.prefab_menu_quit);
				
				timeStopped = true;
				Time.timeScale = 0;
				
				// Controls are destroyed rather than disabled, so no() has to add new ones.
				Destroy(gameObject.GetComponent<CameraGameplayControls>());
				
				if(Gameplay.directHeroGO != null)
					Destroy(Gameplay.directHeroGO.GetComponent<TankControls>());
			}
			else
				no();
		}
	}
	
	//// Misc 
	
	public static void no()
	{
		if(!Application.isEditor)
			Cursor.visible = false;

		timeStopped = false;
		Time.timeScale = 1;

		Camera.main.gameObject.AddComponent<CameraGameplayControls>();
		
		if(Gameplay.directHeroGO != null)
			Gameplay.directHeroGO.AddComponent<TankControls>();

		Destroy(menu_quit);
	}
}

}

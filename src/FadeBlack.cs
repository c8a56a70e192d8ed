/*
 * Single-image version of the preload fade, using the black canvas prefab and a rate of 3 alpha
 * per second, about a third of a second per fade. Start applies the starting alpha at once, so a
 * fade-out covers the screen fully from its first frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYSALIN
{
	public class FadeBlack : MonoBehaviour
	{
		// fade mode
		// 0 = fade to color
		// 1 = fade to transparency
		// 2 = no fading
		public int fadeMode;
		
		private Color c;
		private float alpha;
		
		public static Image preloadImg1;
		
		private void Start()
		{
			if(SceneLoader.PreloadCanvasGO == null)
			{
				SceneLoader.PreloadCanvasGO = Object.Instantiate(SceneLoader.prefab_preloadcanvasblack);
			}
			SceneLoader.PreloadCanvas = SceneLoader.PreloadCanvasGO.GetComponent<Canvas>();
			Image[] imgs = SceneLoader.PreloadCanvasGO.GetComponentsInChildren<Image>();
			preloadImg1 = imgs[0];
			c = preloadImg1.color;
			alpha = 1f;
			
			if(fadeMode == 0)
			{
				Gameplay.FadeComplete = false;
				alpha = 0f;
			}
			else if(fadeMode == 2)
			{
				Gameplay.FadeComplete = true;
				Destroy(this);
			}
			
			c.a = alpha;
			preloadImg1.color = c;
		}
		
		private void Update()
		{
			if(fadeMode == 1)
			{
				// A fade-out holds the canvas opaque until Gameplay.FadeComplete is true, and
				// leaves the canvas in place once it is done.
				if(!Gameplay.FadeComplete) return;
				
				if(alpha > 0)
				{
					alpha -= 3f*Time.deltaTime;
					if(alpha <= 0f)
					{
						alpha = 0f;
						c.a = alpha;
						preloadImg1.color = c;
						Destroy(this);
						return;
					}
				}
			}
			else if(fadeMode == 0)
			{
				if(alpha < 1)
				{
					alpha += 3f*Time.deltaTime;
					if(alpha >= 1f)
					{
						alpha = 1f;
						c.a = alpha;
						preloadImg1.color = c;
						Gameplay.FadeComplete = true;
						Destroy(this);
						return;
					}
				}
			}
			c.a = alpha;
			preloadImg1.color = c;
		}
	}
}

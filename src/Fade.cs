/*
 * Fades the shared preload canvas, creating it from its prefab if needed, either in to opaque or
 * out to transparent at 2 alpha per second, then removes this component. Gameplay.FadeComplete is
 * cleared in Start and set when the fade ends, and a finished fade-out also destroys the canvas
 * and clears its static reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYSALIN
{
	public class Fade : MonoBehaviour
	{
		// fade mode
		// 0 = fade to color
		// 1 = fade to transparency
		// 2 = no fading
		public int fadeMode;
		public const int OFF_DESTROY = 1;
		public const int ON_START = 2;
		
		private Color c;
		private float alpha;
		
		public static Image 
		preloadImg1,
		preloadImg2,
		preloadImg3;
		
		private void Start()
		{
			if(SceneLoader.PreloadCanvasGO == null)
			{
				SceneLoader.PreloadCanvasGO = Object.Instantiate(SceneLoader.prefab_preloadcanvas);
			}
			SceneLoader.PreloadCanvas = SceneLoader.PreloadCanvasGO.GetComponent<Canvas>();
			// The canvas must hold at least three Image children; all three are given the first
			// image's color with the current alpha.
			Image[] imgs = SceneLoader.PreloadCanvasGO.GetComponentsInChildren<Image>();
			
			preloadImg1 = imgs[0];
			preloadImg2 = imgs[1];
			preloadImg3 = imgs[2];
			Gameplay.FadeComplete = false;
			
			c = preloadImg1.color;
			// Mode 1 starts from 1 and takes half a second to reach 0; mode 0 takes the same time
			// to go the other way.
			alpha = 1f;
			
			if(fadeMode == 0)
			{
				alpha = 0f;
				c.a = alpha;
				preloadImg1.color = preloadImg2.color = preloadImg3.color = c;
			}
			else if(fadeMode == 2)
			{
				Gameplay.FadeComplete = true;
				Destroy(this);
			}
		}
		
		private void Update()
		{
			if(fadeMode == 1)
			{
				if(alpha > 0)
				{
					alpha -= 2f*Time.deltaTime;
					if(alpha <= 0f)
					{
						alpha = 0f;
						c.a = alpha;
						preloadImg1.color = preloadImg2.color = preloadImg3.color = c;
						Destroy(SceneLoader.PreloadCanvasGO);
						SceneLoader.PreloadCanvasGO = null;
						Gameplay.FadeComplete = true;
						Destroy(this);
						return;
					}
				}
			}
			else if(fadeMode == 0)
			{
				if(alpha < 1)
				{
					alpha += 2f*Time.deltaTime;
					if(alpha >= 1f)
					{
						alpha = 1f;
						c.a = alpha;
						preloadImg1.color = preloadImg2.color = preloadImg3.color = c;
						Gameplay.FadeComplete = true;
						Destroy(this);
						return;
					}
				}
			}

			c.a = alpha;
			preloadImg1.color = preloadImg2.color = preloadImg3.color = c;
		}
	}
}

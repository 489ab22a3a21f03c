/*
 * Sets the shared menu camera, then finds and initializes this object's MainMenu.
 */
using UnityEngine;

namespace Friends2d
{
	public class MainMenuCamera : MCtrl
	{
		public void Init()
		{
			MCtrl.mm_camera = GetComponentInChildren<Camera>();
			mainMenu = GetComponent<MainMenu>();
			mainMenu.Init();
		}
	}
}

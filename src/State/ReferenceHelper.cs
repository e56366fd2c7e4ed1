using UnityEngine;

namespace State
{
	// The scene objects the states work with, found once the UI scene is loaded (StateManager.DelayedStart).
	internal class ReferenceHelper
	{
		public MenuManager menuManager;
		public BirdManager birdManager;
		public LevelManager levelManager;
		public Messenger messenger;

		public void Initialize(Messenger messenger)
		{
			this.messenger = messenger;
			menuManager = SingletonManager.FindByTag("MenuManager").GetComponent<MenuManager>();
			birdManager = SingletonManager.BirdManager;
			levelManager = SingletonManager.LevelManager;
		}
	}
}

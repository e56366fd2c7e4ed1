/*
 * Base class for every state: it holds the shared ReferenceHelper and the state id, exposes the
 * managers through that helper, and gives each lifecycle hook an empty default that returns no
 * transition. Derived states override only the hooks they need. They use ReadValue and
 * TransitionToUpgrade as helpers from their event handlers.
 */
using System;
using UnityEngine;

namespace State
{
	internal abstract class AbstractState : IState
	{
		internal readonly ReferenceHelper referenceHelper;

		protected AbstractState(StateId id, ReferenceHelper referenceHelper)
		{
			this.referenceHelper = referenceHelper;
			this.id = id;
		}

		/// <summary>
		/// Each manager property reads through referenceHelper on every access, so a state sees
		/// whatever the helper holds at that moment.
		/// </summary>
		internal MenuManager menuManager
		{
			get
			{
				return referenceHelper.menuManager;
			}
		}

		internal BirdManager birdManager
		{
			get
			{
				return referenceHelper.birdManager;
			}
		}

		internal LevelManager levelManager
		{
			get
			{
				return referenceHelper.levelManager;
			}
		}

		internal Messenger messenger
		{
			get 
			{ 
				return referenceHelper.messenger; 
			}
		}

		public StateId id { get; private set; }

		public virtual bool InhibitingTransition
		{
			get
			{
				return false;
			}
		}

		public virtual void PrepareToEnter()
		{
		}

		public virtual void Enter()
		{
		}

		public virtual void FadeInCompleted()
		{
		}

		public virtual Transition Update()
		{
			return null;
		}

		public virtual Transition OnEvent(IGameEvent gameEvent)
		{
			return null;
		}

		public virtual void PrepareToExit()
		{
		}

		public virtual void Exit()
		{
		}

		public virtual void FixedUpdate()
		{
			
		}

		/// <summary>
		/// Casts the event to IValueEvent&lt;T&gt;; an event that does not implement it for this T
		/// throws InvalidCastException.
		/// </summary>
		protected T ReadValue<T>(IGameEvent gameEvent)
		{
			IValueEvent<T> valueEvent = ((IValueEvent<T>)gameEvent);
			return valueEvent.value;
		}

		public virtual void OnApplicationPause(bool pause)
		{
			
		}

		protected Transition TransitionToUpgrade()
		{
			// Before the first-upgrade tutorial is done, a player with fewer coins than
			// GetPrice(1) of the current bird's Speed attribute starts a new run instead of
			// opening the upgrade screen.
			if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstUpgrade))
			{
				BirdType currentBird = SingletonManager.StateManager.CurrentBird;
				EconomyParameters.BirdEconomyParameters birdEconomyParameters = ConfigurationManager.EconomyParameters.GetBirdEconomyParams(currentBird);
				var firstUpgradeCost = birdEconomyParameters.GetAttributeParams(BirdAttribute.Speed).GetPrice(1);

				if (SingletonManager.Progress.Coins < firstUpgradeCost)
				{
					return Transition.FadeToGameInitialization();
				}
			}

			return Transition.FadeOutAndIn(StateId.Upgrade);
		}
	}
}

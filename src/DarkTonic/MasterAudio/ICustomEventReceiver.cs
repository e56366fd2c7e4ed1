using UnityEngine;
using System.Collections.Generic;

namespace DarkTonic.MasterAudio
{
	/// <summary>
	/// This interface is used to let Master Audio know of custom events that are
	/// 1) in the same game object and
	/// 2) Require validation to make sure they don't match any Custom Event names in the same game object.
	/// 
	/// Why is validation needed? Master Audio Custom Event Receivers use ALL custom events in the game object
	/// and this prevents users from duplicating custom event names to prevent side-effects when the same in-game event causes
	/// multiple sounds to play at the same time.
	/// </summary>
	public interface ICustomEventReceiver {
		/// <summary>
		/// This method is called by Master Audio when showing the Custom Event Receiver UI
		/// You should ban the game object from creating custom events that match the names of 
		/// the In-code custom events. Master Audio also checks itself to make sure of this
		/// when you click the "Validate" button in the Custom Event Receiver UI.
		/// Note: This method is only called in the editor at design time.
		/// </summary>
		void CheckForIllegalCustomEvents();
		/// <summary>
		/// Return true to indicate object is receiving the sepcified custom event
		/// </summary>
		/// <param name="customEventName"></param>
		/// <returns></returns>
		bool SubscribesToEvent(string customEventName);
		/// <summary>
		/// Called by Master Audio when a custom event is fired for which this game object is registered.
		/// </summary>
		/// <param name="customEventName"></param>
		/// <param name="originPoint"></param>
		void ReceiveEvent(string customEventName, Vector3 originPoint);
		/// <summary>
		/// Provide your custom events to Master Audio in Awake for validation design-time checking.
		/// </summary>
		void RegisterReceiver();
		/// <summary>
		/// Provide your custom events to Master Audio in OnDestroy to make sure nothing errors out.
		/// </summary>
		void UnregisterReceiver();
		/// <summary>
		/// Your array of unique AudioEventGroups.
		/// </summary>
		/// <returns></returns>
		IList<AudioEventGroup> GetAllEvents();
	}
}

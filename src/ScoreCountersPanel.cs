using UnityEngine;

// The counters of the player's keys (and coins) at the top of the menus.
public class ScoreCountersPanel : MonoBehaviour
{
	public CollectableCount keys;
}

/*
 * Switches this object's UISprite to a light-grey panel while the game is in the map state and to
 * a fully transparent one otherwise. It polls the state manager every frame and renames the sprite
 * only when the state id changes.
 */
using UnityEngine;

public class MapBackgroundModifier : MonoBehaviour {

    private const string fullTranparentSprite = "Panel_Transparent";
    private const string lightGreySprite = "Panel_Transparent_LightGrey";

    private UISprite sprite;
    private State.StateId currentStateId;

    private void Awake()
    {
        sprite = GetComponent<UISprite>();
        currentStateId = SingletonManager.StateManager.StateId;
        UpdateSprite(currentStateId);
    }

    private void UpdateSprite(State.StateId stateId)
    {
        sprite.spriteName = stateId == State.StateId.Map ? lightGreySprite : fullTranparentSprite;
    }

    private void Update()
    {
        // Comparing against the cached id limits the sprite assignment to frames where the state
        // changed.
        if (currentStateId != SingletonManager.StateManager.StateId)
        {
            currentStateId = SingletonManager.StateManager.StateId;
            UpdateSprite(currentStateId);
        }
    }

}

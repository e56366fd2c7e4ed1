// Stand-in for NGUI's UIButtonActivate (NGUI is not available here): a click shows or hides its target, as a scene's
// close buttons do without a script of the game's.
using UnityEngine;

public class UIButtonActivate : MonoBehaviour
{
    public GameObject target;
    public bool state = true;

    void OnClick()
    {
        if (target != null)
        {
            target.SetActive(state);
        }
    }
}

/*
 * Tints a scroll thumb towards pressedColor once it is pressed, and back to normalColor when no
 * touches remain.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class ScrollThumbColor : MonoBehaviour 
{
    public Color normalColor;
    public Color pressedColor;

    bool pressed;

    void OnPress()
    {
        pressed = true;
    }

    void Update()
    {
        if (pressed)
        {
            // Moves 15 × deltaTime of the remaining distance each frame; at 60 frames per second
            // that is a quarter.
            GetComponent<UISprite>().color = Color.Lerp(GetComponent<UISprite>().color, pressedColor, Time.deltaTime * 15);
        }

        if (UICamera.touchCount == 0)
        {
            GetComponent<UISprite>().color = Color.Lerp(GetComponent<UISprite>().color, normalColor, Time.deltaTime * 15);
            pressed = false;
        }
    } 
}

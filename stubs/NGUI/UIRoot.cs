// Stand-in for NGUI's UIRoot (NGUI is not available here): Broadcast sends a message down every UI root; pixel size stays 1.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static void Broadcast(string funcName)
    {
        foreach (UIRoot root in FindObjectsOfType<UIRoot>())
        {
            root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
        }
    }

    public float GetPixelSizeAdjustment(int height)
    {
        return 1f;
    }
}

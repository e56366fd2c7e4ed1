// Stand-in for NGUI's UIAtlas (NGUI is not available here): the type only, loaded by name through Resources.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}

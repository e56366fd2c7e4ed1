/*
 * At Start, moves this object to iPhonePosition on small displays and to normalPosition otherwise.
 */
using UnityEngine;

public class IphonePositionModifier : MonoBehaviour
{
    public Vector3 normalPosition;
    public Vector3 iPhonePosition;
	
	public bool applyInEditor;

    void Start()
    {
		AdjustPosition (PlatformInfo.IsSmallDisplay);
    }

    private void AdjustPosition(bool isPhone)
    {
        transform.localPosition = isPhone ? iPhonePosition : normalPosition;
    }

}

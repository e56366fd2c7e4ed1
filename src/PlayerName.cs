/*
 * Keeps a name label one unit above its parent each frame with its rotation reset so it does not
 * turn with the parent, and SetName fills the TextMesh and shows the label.
 */
using UnityEngine;

public class PlayerName : MonoBehaviour {

    private Transform parentTransform;
    /// <summary>
    /// While this is false, LateUpdate sets rotation to identity; when true, it keeps only the z
    /// rotation.
    /// </summary>
    private static readonly bool nameRotating = false;

    private void Start()
    {
        parentTransform = transform.parent;
    }

    private void LateUpdate()
    {
        if (nameRotating)
        {
            Vector3 newRotation = transform.rotation.eulerAngles;
            newRotation.x = 0;
            newRotation.y = 0;
            transform.rotation = Quaternion.Euler(newRotation);
        }
        else
        {
            transform.rotation = Quaternion.identity;
        }
        // Running in LateUpdate lets the label follow the parent's final position for the frame.
        transform.position = parentTransform.position + Vector3.up;
    }

    public void SetName(string playerName)
    {
        gameObject.GetComponent<TextMesh>().text = playerName;
        gameObject.SetActive(true);
    }
}

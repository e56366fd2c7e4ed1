/*
 * Sets the label's text to LocalBuild.Description once, at Awake.
 */
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class VersionLabel : MonoBehaviour
{
    [UsedImplicitly]
    void Awake()
    {
        GetComponent<UILabel>().text = LocalBuild.Description;
    }
}

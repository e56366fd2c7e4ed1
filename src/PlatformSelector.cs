/*
 * Builds the account radio buttons at Awake, one per entry in platforms and in list order, then
 * lays them out with the UITable on the same object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformSelector : MonoBehaviour
{
    readonly List<string> platforms = new List<string> { "Facebook", "GooglePlay", "Connected" };
    public GameObject radioButtonPrefab;

    void Awake()
    {
        foreach (var id in platforms)
        {
            var currentButton = (GameObject)Instantiate(radioButtonPrefab, Vector3.zero, Quaternion.identity);
            currentButton.transform.parent = transform;
            // Reset after parenting so each button has unit scale inside the table.
            currentButton.transform.localScale = Vector3.one;
            PlatformRadioButton platformRadioButton = currentButton.GetComponent<PlatformRadioButton>();
            platformRadioButton.Initialize(id);
        }

        GetComponent<UITable>().Reposition();
    }
}

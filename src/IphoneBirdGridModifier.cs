/*
 * On Awake, widens the UIGrid cells by 70 on wide screens and stores the rounded width in
 * currentCellWidth.
 */
using UnityEngine;

public class IphoneBirdGridModifier : MonoBehaviour
{
	private UIGrid uiGrid;
    static public int currentCellWidth = 400;
	
	private void Awake ()
	{
		uiGrid = GetComponent<UIGrid> ();
		
		if (uiGrid != null)
		{
			if (PlatformInfo.IsWideScreen)
			{
				uiGrid.cellWidth += 70f;
			}
            currentCellWidth = Mathf.RoundToInt(uiGrid.cellWidth);
		}
	}
}

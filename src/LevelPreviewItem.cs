/*
 * Holds an inspector-assigned list of transforms and has no behaviour of its own.
 */
using UnityEngine;

using System.Collections.Generic;



public class LevelPreviewItem : MonoBehaviour
{
	public List<Transform> items;
}

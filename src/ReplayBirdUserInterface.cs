/*
 * Serializable holder that lets the Unity inspector set a container object and a ReplayBirdName
 * prefab.
 */
using System;
using UnityEngine;

[Serializable]
public class ReplayBirdUserInterface
{
	public GameObject replayBirdNameContainer;
	public ReplayBirdName replayBirdNamePrefab;
}

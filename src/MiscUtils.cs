using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MiscUtils
{
	// Runs a coroutine to its end right now; yielded coroutines (IEnumerator) run nested, other yields are skipped.
	public static void ExecuteCoroutine(IEnumerator coroutine)
	{
		while (coroutine.MoveNext())
		{
			IEnumerator nested = coroutine.Current as IEnumerator;
			if (nested != null)
				ExecuteCoroutine(nested);
		}
	}

	// Depth-first search of the descendants by name; null if there is none.
	public static Transform FindChildByName(this Transform parent, string name)
	{
		foreach (Transform child in parent)
		{
			if (child.name == name)
				return child;
			Transform found = FindChildByName(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	// All descendants, parents before their children (not the transform itself).
	public static IEnumerable<Transform> GetAllChildTransforms(Transform parent)
	{
		List<Transform> result = new List<Transform>();
		AddChildren(parent, result);
		return result;
	}

	// The path from root down to target, as Transform.Find takes it; it starts with root's own name unless excludeRoot.
	public static string GetPathRelativeTo(Transform target, Transform root, bool excludeRoot)
	{
		string path = target.name;
		for (Transform t = target.parent; t != null && t != root; t = t.parent)
			path = t.name + "/" + path;
		return excludeRoot || root == null ? path : root.name + "/" + path;
	}

	public static void SetLayerRecursively(GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
			SetLayerRecursively(child.gameObject, layer);
	}

	public static void DestroyChildren(GameObject gameObject)
	{
		Transform parent = gameObject.transform;
		for (int i = parent.childCount - 1; i >= 0; i--)
			Object.Destroy(parent.GetChild(i).gameObject);
	}

	// Puts the text's glyphs in the label's font texture ahead of time, so showing it later costs no hitch.
	public static void WarmupLabel(UILabel label, string text)
	{
		if (label == null || label.trueTypeFont == null || string.IsNullOrEmpty(text))
			return;
		FontManager.GetDynamicFont(label.trueTypeFont).RequestCharactersInTexture(text, label.GetRenderedFontSize(label.fontSize), label.fontStyle);
	}

	private static void AddChildren(Transform parent, List<Transform> result)
	{
		foreach (Transform child in parent)
		{
			result.Add(child);
			AddChildren(child, result);
		}
	}
}

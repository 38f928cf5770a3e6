/*
 * Finds GameObjects either by a slash-joined name path or by walking child indices.
 */
using UnityEngine;

public class HierarchyUtil
{
	/// <summary>
	/// pathは/区切り、先頭が/ならルートから、なければどこからでも探す。pathsはその下に続く
	/// </summary>
	public static GameObject FindByPath(string path, params string[] paths)
	{
		// For example, FindByPath("UI", "Panel", "Btn") searches for "UI/Panel/Btn".
		var fullPath = path;
		foreach (var part in paths)
		{
			fullPath += "/" + part;
		}
		return GameObject.Find(fullPath);
	}

	/// <summary>
	/// wayPointsの順に子を辿る。１以下の値は最初の子。見つからないとnull
	/// </summary>
	public static GameObject GetIndexPointedObject(GameObject obj, params int[] wayPoints)
	{
		if (obj == null) return null;
		var current = obj.transform;
		foreach (var wayPoint in wayPoints)
		{
			// Indices are 1-based: wayPoints (2, 0) takes the second child, then that child's
			// first child. An index past the last child gives null.
			var index = Mathf.Max(wayPoint, 1) - 1;
			if (index >= current.childCount) return null;
			current = current.GetChild(index);
		}
		return current.gameObject;
	}
}

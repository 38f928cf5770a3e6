/*
 * Maps path strings to child GameObjects for lookup by path. Awake creates the empty dictionary,
 * indexChildren fills it from the serialized children array, and GetChild and GetChildTransform
 * read it, returning null for any path that is not indexed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChildrenIndexer : MonoBehaviour {
    private Dictionary<string, GameObject> childrenIndex;

    public ChildGameObject[] children;

    public void FindAndIndexChildren() {
    }


    // Use this for initialization
    void Awake () {
        childrenIndex = new Dictionary<string, GameObject>();
    }

    public GameObject GetChild(string path)
    {
        if (childrenIndex == null || !childrenIndex.ContainsKey(path))
        {
            return null;
        }

        return childrenIndex[path];
    }

    public Transform GetChildTransform(string path)
    {
        GameObject childGameObject = this.GetChild(path);

        if (childGameObject == null)
        {
            return null;
        }

        return childGameObject.GetComponent<Transform>();
    }

    /// <summary>
    /// Does nothing before Awake or when no array is assigned; otherwise it rebuilds the index from
    /// scratch, and a repeated path keeps the last entry, so paths a, b, a map a to the third
    /// object.
    /// </summary>
    private void indexChildren()
    {
        if (childrenIndex == null || children == null)
        {
            return;
        }

        childrenIndex.Clear();

        foreach (ChildGameObject child in children)
        {
            if (!childrenIndex.ContainsKey(child.path))
            {
                childrenIndex.Add(child.path, child.childGameObject);
            }
            else
            {
                childrenIndex[child.path] = child.childGameObject;
            }
        }
    }
}

[System.Serializable]
public class ChildGameObject
{
    public string path;
    public GameObject childGameObject;
}

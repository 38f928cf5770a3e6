/*
 * Serializable asset listing object paths, each paired with a visibility flag; nothing here
 * applies them.
 */
using System;
using UnityEngine;

namespace Gemini
{
  [Serializable]
  public class GameObjectVisibility
  {
    public string path;
    public bool visible;
  }

	/// <summary>
	/// debug用オブジェクト非表示リストクラス。
	/// </summary>
	public class GameObjectVisibilities : ScriptableObject
	{
		public GameObjectVisibility[] catalog;
	}
}

/*
 * Null-tolerant wrappers for common GameObject operations. Activation checks and toggles return
 * false on null instead of throwing, component lookup can add the component when it is absent, and
 * path and index searches are handed to HierarchyUtil.
 */
using UnityEngine;

public class NullSafeUtil
{
	/// <summary>
	/// objがnullの場合false。それ以外はobjのactiveSelfを返す。
	/// </summary>
	/// <returns>objがアクティブか。</returns>
	public static bool IsActive( GameObject obj)
	{
		if ( obj == null) return false;
		// activeSelf ignores parents, so an object under an inactive parent still reports true
		// here.
		return obj.activeSelf;
	}

	/// <summary>
	/// objがnullの場合何もせずにfalse。objが既にvalueと等しい場合何もせずにfalse。
	/// </summary>
	/// <returns>実際にSetActiveを実行したか。</returns>
	public static bool SetActive( GameObject obj, bool value)
	{
		if ( obj == null) return false;
		// Skipping an unchanged state means true is returned only when the state really flipped,
		// for example from false to true.
		if ( obj.activeSelf == value) return false;
		obj.SetActive( value);
		return true;
	}

	/// <summary>
	/// transformがnullの場合何もせずにfalse。既にvalueと等しい場合何もせずにfalse。
	/// </summary>
	/// <returns>実際にSetActiveを実行したか。</returns>
	public static bool SetActive( Transform transform, bool value)
	{
		if ( transform == null) return false;
		if ( transform.gameObject == null) return false;
		if ( transform.gameObject.activeSelf == value) return false;
		transform.gameObject.SetActive( value);
		return true;
	}

	/// <summary>
	/// objがnullならnull
	/// componentが見つからなかったときはaddIfNotFoundがtrueだったとき追加
	/// </summary>
	public static T GetComponent<T>( GameObject obj, bool addIfNotFound = true) where T : Component
	{
		if ( obj == null) return null;
		var r = obj.GetComponent<T>();
		// With the default addIfNotFound of true, the result is null only when obj is null;
		// passing false returns null for a missing component.
		if( r == null){
			if( addIfNotFound){
				r = obj.AddComponent<T>();
			}
		}
		return r;
	}

	/// <summary>
	/// シーン上のオブジェクトをpathから検索
	/// pathは/区切りで先頭の/はなくても良い
	/// </summary>
	public static GameObject Find(string path)
	{
		return HierarchyUtil.FindByPath( path);
	}

	/// <summary>
	/// シーン上のオブジェクトをpathから検索
	/// pathは/区切りで先頭の/はなくても良い
	/// </summary>
	public static GameObject FindByPath(string path, params string[] paths)
	{
		return HierarchyUtil.FindByPath( path, paths);
	}

	/// <summary>
	/// Unityのインスペクタ上で見える順序で見つからないとnull。wayPointsで１以下の値を指定すると最初の子オブジェクトになる。
	/// indexを使う
	/// </summary>
	public static GameObject GetIndexPointedObject(GameObject obj, params int[] wayPoints)
	{
		return HierarchyUtil.GetIndexPointedObject( obj, wayPoints);
	}
}

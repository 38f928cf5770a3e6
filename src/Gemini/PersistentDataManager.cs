#pragma warning disable 1591
#pragma warning disable 0618
using UnityEngine;
using Aries.Common;

namespace Gemini {
	///
	/// ScenectやUnityEngins.ApplicationにつられてSingletonMonoBehaviourが死んだ時に一緒に開放される
	/// 使い捨てデータ共有マネージャ
	///
	public class PersistentDataManager : SingletonMonoBehaviour<PersistentDataManager> {
		public GameObject SceneSharedData;
		
		/// <summary>
		/// Calling again with an existing name overwrites that container's data instead of adding a
		/// second child.
		/// </summary>
		public void CreateData<T>( string name, T targetData ) where T : class {
			var container = findContainer( name );
			if( container == null ) {
				if( SceneSharedData == null ) {
					SceneSharedData = new GameObject("SceneSharedData");
					GameObject.DontDestroyOnLoad( SceneSharedData );
				}
				
				var gameObject = new GameObject(name);
				gameObject.transform.parent = SceneSharedData.transform;
				container = gameObject.AddComponent<PersistentContainer>();//Create A PersistentContainer
			}
			container.SetData( targetData );
		}
		
		private PersistentContainer findContainer( string name ) {
			if( SceneSharedData == null ) {
				SceneSharedData = GameObject.Find("SceneSharedData");
				if ( SceneSharedData == null ) {
					return null;
				}
			}
			
			// Only direct children are searched, so names work as flat keys, and a name containing
			// '/' is read as a path.
			Transform childTransform = (Transform)SceneSharedData.transform.FindChild( name );
			
			if( childTransform == null ) {
				return null;
			}
			GameObject childObject = childTransform.gameObject;
			if( childObject == null ) {
				return null;
			}
			PersistentContainer container = childObject.GetComponent<PersistentContainer>();
			if( container == null ) {
				// A child without a container is treated as stale and destroyed, and the key then
				// reads as absent.
				Destroy( childObject );
				return null;
			}
			return container;
		}
		
		public T FindData<T>( string name ) where T : class {
			PersistentContainer container = findContainer(name);
			
			if( container == null ) {
				return (T)null;
			}
			return container.GetData<T>();
		}
		
		public void Destroy( string name ) {
			PersistentContainer container = findContainer(name);
			if( container == null ) {
				return;
			}
			
			// Unity defers the destruction to the end of the frame, so the child can still be
			// found until then; the container's OnDestroy then drops its reference.
			GameObject.Destroy( container.gameObject );
		}
	}
	
	
	internal class PersistentContainer : MonoBehaviour {
		private object data;
		public void SetData<T>( T targetData ) {
			data = targetData;
		}
		
		public T GetData<T>() {
			// The cast throws InvalidCastException if the stored value is of another type, for
			// example FindData<string> on a stored list; a null value comes back as null.
			return (T)data;
		}
		
		public void OnDestroy() {
			data = null;
		}
	}
}

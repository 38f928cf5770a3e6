/*
 * Key-value store backed by one static Hashtable, so every DataStore instance reads and writes the
 * same entries. The typed model methods build on Set, Get and Delete, using the type's full name
 * as the key, so SetModel<T>(v) followed by GetModel<T>() round-trips. The keyed overloads let
 * several values of one type coexist.
 */
using UnityEngine;
using System.Collections;

namespace Gemini
{
    /// <summary>
    /// こいつは単体ではprefabにでも突っ込んどけばうごく。
    /// </summary>
    public class DataStore : MonoBehaviour, IDataStore
    {
        /// <summary>
        /// Static, so entries outlive any single component and are shared by all instances.
        /// </summary>
        private static Hashtable DB = new Hashtable();

        public void Set(object key, object value)
        {
            DB[key] = value;
        }

        public object Get(object key)
        {
            // An absent key yields null, so a stored null and a missing key look the same here;
            // HasKey tells them apart.
            if (!DB.ContainsKey(key))
                return null;
            return DB[key];
        }

        public void Delete(object key)
        {
            if (DB.ContainsKey(key))
                DB.Remove(key);
        }

        public bool HasKey(object key)
        {
            return DB.ContainsKey(key);
        }

        public void Clear()
        {
            DB.Clear();
        }

        public int Count()
        {
            return DB.Count;
        }

        public Hashtable GetDB()
        {
            // Returns the live table, so edits through it change what every instance sees.
            return DB;
        }

        #region ---- for new API ----

        /// <summary>
        /// type名をKeyにしたDBからモデルを取得する
        /// </summary>
        public T GetModel<T>()
        {
            // Key is the full name of the static type T, so SetModel<Base>(derived) can only be
            // read back with GetModel<Base>().
            return GetModel<T>(typeof(T).FullName);
        }

        /// <summary>
        /// key名からモデルを取得する
        /// </summary>
        public T GetModel<T>(object key)
        {
            return (T)Get(key);
        }

        /// <summary>
        /// type名をKeyにしたDBからモデルをセットする
        /// </summary>
        public void SetModel<T>(T value)
        {
            Set(typeof(T).FullName, value);
        }

        /// <summary>
        /// keyを指定してモデルをセットする
        /// </summary>
        public void SetModel<T>(object key, T value)
        {
            Set(key, value);
        }


        /// <summary>
        /// type名をKeyにしたDBからモデルを削除する
        /// </summary>
        public void DeleteModel<T>()
        {
            Delete(typeof(T).FullName);
        }

        #endregion
    }
}

/*
 * Tracks shown dialogs by name, calling each one's open callback when shown and its close callback
 * when it is dismissed. Every frame, any key press closes the dialogs that allow it, and dialogs
 * past their timeout are closed. Awake creates the dictionary, so ShowDialog must not be called
 * before Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Reaction UI のライフサイクルを管理する
/// <para>メインスレッドで生存している必要があるため</para>
/// <para>シーン遷移する場合は DondDestroyOnLoad でシーンに残らないようにするのが望ましい</para>
/// </summary>
public class DialogMediator : MonoBehaviour {
	/// <summary>
	/// 表示しているダイアログ
	/// </summary>
	Dictionary<string, DialogSpec> showingDialogs;
	class DialogSpec {
		readonly string name;
		readonly Action open, close;
		readonly bool anyKeyClose;
        readonly float timeout;
        /// 表示を開始した時刻
        readonly float openedTime;
		/// <summary>
		/// openedTime is taken from Time.time at construction, which is when ShowDialog shows the
		/// dialog.
		/// </summary>
		public DialogSpec(string name, Action open, Action close, bool anyKeyClose, float timeout = 0) {
			this.name = name;
			this.open = open;
			this.close = close;
			this.anyKeyClose = anyKeyClose;
            this.timeout = timeout;
            openedTime = Time.time;
		}
		public string Name { get { return name; } }
		public Action Open { get { return open; } }
		public Action Close { get { return close; } }
		public bool AnyKeyClose { get { return anyKeyClose; } }
        public float Timeout { get { return timeout; } }
        /// <summary>
        /// A timeout of zero or less never expires. For example, timeout 3 with openedTime 10
        /// expires once Time.time exceeds 13.
        /// </summary>
        public bool HasTimedOut { get { return 0 < timeout && timeout < (Time.time - openedTime); } }
    }
	public void Awake() {
		showingDialogs = new Dictionary<string, DialogSpec>();
	}
	public void ShowDialog(string name, Action open, Action close, bool anyKeyClose, float timeout = 0) {
		// 元々表示していたら閉じておく
		if (showingDialogs.ContainsKey(name)) {
			showingDialogs[name].Close();
			showingDialogs.Remove(name);
		}
		var spec = new DialogSpec(name, open, close, anyKeyClose, timeout);
		showingDialogs.Add(name, spec);
		spec.Open();
	}
	public void Update() {
		// Any-key closing runs first, and the dialogs it closes are already removed, so the
		// timeout pass never closes them again.
		if (Input.anyKeyDown) { CloseDialogsIfAnyKeyReaction(); }
		CloseDialogsIfTimedOut();
	}
	void CloseDialogsIfAnyKeyReaction() {
		// Names are collected and removed after the loop, because removing entries while
		// enumerating the dictionary throws.
		var shouldRemove = new List<string>();
		foreach (var dialog in showingDialogs.Values) {
			if (dialog.AnyKeyClose) {
				dialog.Close();
				shouldRemove.Add(dialog.Name);
			}
		}
		foreach (var name in shouldRemove) { 
			showingDialogs.Remove(name);
		}
	}
	void CloseDialogsIfTimedOut() {
		var shouldRemove = new List<string>();
		foreach (var dialog in showingDialogs.Values) {
			if (dialog.HasTimedOut) {
				dialog.Close();
				shouldRemove.Add(dialog.Name);
			}
		}
		foreach (var name in shouldRemove) {
            showingDialogs.Remove(name);
		}
	}
}

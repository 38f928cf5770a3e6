/*
 * Tracks open dialogs by name and closes them when a key is pressed or a timeout passes.
 * ShowDialog records a spec and invokes its open callback. Update checks every frame and invokes
 * each matching dialog's close callback before dropping it. Awake must run before ShowDialog,
 * since it creates the dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoloDialogMediator : MonoBehaviour
{
	#region Data Structures
	private class DialogSpec
	{
		private readonly string name;
		
		private readonly float timeout;
		private readonly float openedTime;
		
		private readonly bool anyKeyClose;
		
		private readonly Action open;
		private readonly Action close;

		#region Properties
		public string Name {
			get { return name; }
		}
		public Action Open {
			get { return open; }
		}
		public Action Close {
			get { return close; }
		}
		public bool AnyKeyClose {
			get { return anyKeyClose; }
		}
		public float Timeout {
			get { return timeout; }
		}
		public bool HasTimedOut {
			// A timeout of zero or less never expires. With timeout 3 and openedTime 10, the
			// dialog expires once Time.time passes 13.
			get { return 0 < timeout && timeout < Time.time - openedTime; }
		}
		#endregion
		
		public DialogSpec (string name, Action open, Action close, bool anyKeyClose, float timeout = 0)
		{
			this.name = name;
			this.open = open;
			this.close = close;
			this.anyKeyClose = anyKeyClose;
			this.timeout = timeout;
			
			// Captured at construction, which ShowDialog does just before invoking open.
			this.openedTime = Time.time;
		}
	}
	#endregion

	private Dictionary<string, DialogSpec> showingDialogs;

	public void Awake ()
	{
		this.showingDialogs = new Dictionary<string, DialogSpec> ();
	}
	
	public void ShowDialog (string name, Action open, Action close, bool anyKeyClose, float timeout = 0)
	{
		// Showing a name that is already open first closes the old one, so its close runs before
		// the new open.
		if (this.showingDialogs.ContainsKey (name)) {
			this.showingDialogs [name].Close.Invoke ();
			this.showingDialogs.Remove (name);
		}
		
		DialogSpec newDialog = new DialogSpec (name, open, close, anyKeyClose, timeout);
		this.showingDialogs.Add (name, newDialog);
		newDialog.Open.Invoke ();
	}
	
	public void Update ()
	{
		if (Input.anyKeyDown) {
			this.CloseDialogsIfAnyKeyReaction ();
		}
		// Runs after the any-key pass, so dialogs already closed by a key are not checked or
		// closed again.
		this.CloseDialogsIfTimedOut ();
	}
	
	private void CloseDialogsIfAnyKeyReaction ()
	{
		// Names are collected and removed after the loop, because removing from a dictionary while
		// enumerating it throws.
		List<string> removed = new List<string> ();
		foreach (DialogSpec spec in this.showingDialogs.Values) {
			if (spec.AnyKeyClose) {
				spec.Close.Invoke ();
				removed.Add (spec.Name);
			}
		}
		foreach (string name in removed) {
			this.showingDialogs.Remove (name);
		}
	}
	
	private void CloseDialogsIfTimedOut ()
	{
		List<string> removed = new List<string> ();
		foreach (DialogSpec spec in this.showingDialogs.Values) {
			if (spec.HasTimedOut) {
				spec.Close.Invoke ();
				removed.Add (spec.Name);
			}
		}
		foreach (string name in removed) {
			this.showingDialogs.Remove (name);
		}
	}
}

/*
 * Groups a UI button with its description label, sub label and icon sprite so they can be greyed
 * out or restored together. CreateBtnSet must run first to store the widgets. The enable and
 * disable methods then set the button's isEnabled flag and recolor its parts. The parameterless
 * overloads touch all four widgets and need every one set. The bool overloads skip the sub label
 * and allow a null icon; their isMini value is never read.
 */
using UnityEngine;

public class SoloCommandBtn
{
	private UIButton btn;
	private UILabel btnDescription;
	private UILabel subLabel;
	
	private UISprite icon;
	
	public SoloCommandBtn ()
	{
	}
	

	public UIButton Btn {
		get {
			return this.btn;
		}
	}

	public UILabel BtnDescription {
		get {
			return this.btnDescription;
		}
	}
	
	public UILabel SubLabel {
		get {
			return subLabel;
		}
	}
	
	public UISprite Icon {
		get {
			return icon;
		}
	}
	
	/// <summary>
	/// The second argument is stored as BtnDescription and the third as SubLabel.
	/// </summary>
	public void CreateBtnSet(UIButton input_btn, UILabel sub_sprite, UILabel sub_label, UISprite btn_icon) {
		this.btn = input_btn;
		this.btnDescription = sub_sprite;
		this.subLabel = sub_label;
		this.icon = btn_icon;
	}
	
	public void BtnDisable() {
		Debug.Log (this.btnDescription.name);
		this.btn.isEnabled = false;
		// Description and icon share one grey (0.313 per channel), while the sub label gets its
		// own darker disabled tint.
		this.btnDescription.color = new Color((float)0.313, (float)0.313, (float)0.313);
		this.subLabel.color = new Color((float)0.333, (float)0.254, (float)0.0);
		this.icon.color = new Color((float)0.313, (float)0.313, (float)0.313);
	}
	
	public void BtnDisable(bool isMini) {
		this.btn.isEnabled = false;
		this.btnDescription.color = new Color((float)0.313, (float)0.313, (float)0.313);
		if (this.icon != null) {
			this.icon.color = new Color((float)0.313, (float)0.313, (float)0.313);
		}
	}
	
	public void BtnEnable() {
		this.btn.isEnabled = true;
		this.btnDescription.color = new Color((float)1.0, (float)1.0, (float)1.0);
		// Restores the sub label's own enabled tint rather than plain white.
		this.subLabel.color = new Color((float)0.990, (float)0.819, (float)0.0);
		this.icon.color = new Color((float)1.0, (float)1.0, (float)1.0);
	}
	
	public void BtnEnable(bool isMini) {
		this.btn.isEnabled = true;
		this.btnDescription.color = new Color((float)1.0, (float)1.0, (float)1.0);
		if (this.icon != null) {
			this.icon.color = new Color((float)1.0, (float)1.0, (float)1.0);
		}
	}
}

/*
 * Groups an NGUI button with its description label and sub label, so that enabling, disabling and
 * hiding change all of them together. CreateBtnSet must run before any other method, because the
 * fields start out null.
 */
using UnityEngine;

public class CommandBtn{
    /*
     * コマンド用コンポーネントヲ管理できるヨー
     */
    UIButton btn;
    UILabel btnDescription;
    UILabel subLabel;

    public UIButton Btn {
        get{ return this.btn; }
    }
    public UILabel BtnDescription {
        get{ return this.btnDescription; }
    }
    public UILabel SubLabel {
        get{ return this.subLabel; }
    }

    public void CreateBtnSet(UIButton input_btn, UILabel sub_sprite, UILabel sub_label){
        btn = input_btn;
        btnDescription = sub_sprite;
        subLabel = sub_label;
    }

    public void BtnDisable(){
        Debug.Log(btnDescription.name);
        btn.isEnabled = false;
        // Disabled state: description grey (80/255 per channel) and sub label a dark amber.
        btnDescription.color = new Color(80f/255f, 80f/255f, 80f/255f);
        subLabel.color = new Color(85f/255f,65f/255f,0/255);
    }

    /// <summary>
    /// The bool overloads change only the button and description, whatever the flag's value, so
    /// buttons without a sub label can use them.
    /// </summary>
    public void BtnDisable(bool isMini){
        btn.isEnabled = false;
        btnDescription.color = new Color(80f/255f, 80f/255f, 80f/255f);
    }

    public void BtnEnable(){
        btn.isEnabled = true;
        btnDescription.color = new Color(255f/255f, 255f/255f, 255f/255f);
        subLabel.color = new Color(253f/255f, 209f/255f, 0f/255f);
    }

    public void BtnEnable(bool isMini){
        btn.isEnabled = true;
        btnDescription.color = new Color(255f/255f, 255f/255f, 255f/255f);
    }

    public void BtnHide(){
        // Hiding only sets the sprite alpha; isEnabled is left unchanged, so a hidden button keeps
        // its enabled state.
        btn.GetComponent<UISprite>().alpha = 0;
    }

    public void BtnShow(){
        btn.GetComponent<UISprite>().alpha = 1;
    }
}

/*
 * Holds a uGUI button together with its description text, an optional sub label and two materials,
 * and switches them as one between enabled, disabled, hidden and shown looks. CreateBtnSet must
 * run first, since every other method reads the fields it sets.
 */
using UnityEngine.UI;
using UnityEngine;

public class CommandBtnObj
{
	//Properties
	private Button btn;
	private Text btnDescription;
	private Text subLabel;
	private Material btnSilver;
	private Material btnGrayout;
	
	//Getter
	public Button Btn
	{
		get{
			return btn;	
		}
	}
	public Text BtnDescription
	{
		get{
			return btnDescription;	
		}
	}
	public Text SubLabel
	{
		get{
			return subLabel;	
		}	
	}
	public Material BtnSilver
	{
		get{
			return btnSilver;	
		}	
	}
	public Material BtnGrayout
	{
		get{
			return btnGrayout;	
		}	
	}
	
	//Method
	public void CreateBtnSet(Button input_btn , Text sub_sprite ,Text sub_label , Material btn_Silver , Material btn_Grayout )
	{
		btn				= input_btn;
		btnDescription	= sub_sprite;
		subLabel		= sub_label;
		btnSilver		= btn_Silver;
		btnGrayout		= btn_Grayout;
	}
	
	/// <summary>
	/// Disabling swaps the description to the gray-out material and darkens the sub label if one
	/// was given.
	/// </summary>
	public void BtnDisable()
	{
		btn.interactable		= false;
		btnDescription.material	= btnGrayout;
		if(subLabel!=null)
		{
			subLabel.color = new Color(0.333f,0.254f,0f,1f);
		}
	}
	/// <summary>
	/// The flag is never read; this overload differs only by leaving the sub label colour alone.
	/// </summary>
	public void BtnDisable(bool isMini)
	{
		btn.interactable		= false;
		btnDescription.material	= btnGrayout;
	}
	
	public void BtnEnable()
	{
		btn.interactable		= true;
		btnDescription.material	= btnSilver;
		if(subLabel!=null)
		{
			subLabel.color = new Color(0.99f,0.819f,0f,1f);
		}
	}
	
	public void BtnEnable(bool isMini)
	{
		btn.interactable		= true;
		btnDescription.material	= btnSilver;
	}
	
	/// <summary>
	/// Hiding sets the button Image alpha to zero instead of deactivating the object, so the button
	/// keeps its layout space. The button must have an Image component.
	/// </summary>
	public void BtnHide()
	{
		btn.GetComponent<Image>().color = new Color(1f , 1f , 1f , 0.0f);
		btn.interactable = false;
	}
	public void BtnShow()
	{
		btn.GetComponent<Image>().color = new Color(1f , 1f , 1f , 1f);
		btn.interactable = true;
	}
		
}

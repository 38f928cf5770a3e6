/*
 * Shows an enemy's name and HP in two UI Text fields, with HP formatted with group separators,
 * such as 1234567 as "1,234,567".
 */
using UnityEngine;
using UnityEngine.UI;

public class GvcEnemyStatus : MonoBehaviour
{
	public Text textName;
	public Text textHp;

	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
	}

	public void SetName( string name )
	{
		this.textName.text = name;
	}

	public void SetHp( long hp )
	{
		this.textHp.text = hp.ToString( "N0" );
	}
}

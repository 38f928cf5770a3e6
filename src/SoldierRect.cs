/// <summary>
/// Holds one animation frame's source rectangle in texture pixels and its pivot, which
/// SolderLoad.SetSprite passes to Sprite.Create as that frame's rect and pivot.
/// </summary>
public class SoldierRect
{
	private int rectX;
	private int rectY;
	private float pivotX;
	private float pivotY;
	private int width;
	private int height;

	public int RectX
	{
		get {return this.rectX;}
		set {this.rectX = value;}
	}
	public int RectY
	{
		get {return this.rectY;}
		set {this.rectY = value;}
	}
	public float PivotX
	{
		get {return this.pivotX;}
		set {this.pivotX = value;}
	}
	public float PivotY
	{
		get {return this.pivotY;}
		set {this.pivotY = value;}
	}
	public int Width
	{
		get {return this.width;}
		set {this.width = value;}
	}
	public int Height
	{
		get {return this.height;}
		set {this.height = value;}
	}	
}

/*
 * Once in Awake, clones baseMesh, remaps its UVs to one tile of an xTile by yTile atlas and moves
 * its vertices, then gives the copy to the ParticleSystemRenderer on the same object. Check runs
 * first and sets a flag for each group whose inspector values differ from the defaults. UVChange
 * then skips any group left at its default. Changes made after Awake are not applied.
 */
using UnityEngine;

/// <summary>
/// This script use to chang particle mesh data.
/// </summary>

[AddComponentMenu("Creative-Tool/Shader/ParticleMeshEditor")]
public class ParticleMeshEditor : MonoBehaviour {

	//uv
	public int xTile = 1;
	/// <summary>
	/// Tile grid size; values below 1 give no valid tile.
	/// </summary>
	public int yTile = 1;
	/// <summary>
	/// One-based tile number, counted left to right along each row from the top row.
	/// </summary>
	public int dispIndex = 1;
	
	//transform
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale = Vector3.one;
	
	//about the mesh
	public Mesh baseMesh;
	public bool isSet = false;
	
	//ParticleSystemRenderer
	private ParticleSystemRenderer particleSystemRenderer;
			
	//particleMesh
	private Mesh mesh;
	
	//local value use to UVChange()
	private Vector2[] uv;
	private Vector3[] vertices;
	
	//flag
	private bool isChangeUV;
	private bool isChangePosition;
	private bool isChangeRotation;
	private bool isChangeScale;

	void Awake() {
		Check();
		UVChange();
	}
	
	//Check the data is use inspector set or not.
	void Check() {
		isChangeUV = false;
		isChangePosition = false;
		isChangeRotation = false;
		isChangeScale = false;
		
		// Only values that differ from the defaults trigger work, so a default setup leaves the
		// cloned mesh untouched.
		if (xTile != 1 || yTile != 1 || dispIndex != 1) isChangeUV = true;
		if (position != Vector3.zero) isChangePosition = true;
		if (rotation != Vector3.zero) isChangeRotation = true;
		if (scale != Vector3.one) isChangeScale = true;
						
	}
		
	//change the positon,rotation,scale and uv data from inspector.
	void UVChange() {
		particleSystemRenderer = this.GetComponent<ParticleSystemRenderer>();
		// Copies the mesh so the shared baseMesh asset is not changed.
		mesh = (Mesh)GameObject.Instantiate(baseMesh); 
		
		//change uv
		if (isChangeUV)
		{	
			// Integer division already floors. Example: xTile 4, yTile 2, dispIndex 6 gives gy =
			// 5/4 + 1 = 2 and gx = 6 % 4 = 2.
			int gy = (int)Mathf.Floor((dispIndex - 1) / xTile) + 1;
			int gx = (dispIndex) % xTile;
			// A remainder of 0 means the last column, e.g. dispIndex 4 with xTile 4.
			if (gx == 0)
			{
				gx = xTile;	
			}
			uv = new Vector2[mesh.uv.Length];			
			for (int k = 0; k < mesh.uv.Length; k++)
			{				
				// For the example, u shifts by 1 and v by yTile - gy = 0; after scaling by (1/4,
				// 1/2), u spans 0.25 to 0.5 and v spans 0 to 0.5, which is the bottom row.
				uv[k] = new Vector2((float)(mesh.uv[k].x + gx - 1), (float)((float)mesh.uv[k].y + (yTile - gy)));
				uv[k].Scale(new Vector2((1 / (float)xTile), (1 / (float)yTile)));
			}
			mesh.uv = uv;
		} 
				
		//change position,rotation,scale
		if (isChangePosition || isChangeRotation || isChangeScale)
		{		
			vertices = new Vector3[mesh.vertices.Length];
			for (int j = 0; j < mesh.vertices.Length; j++)
			{
				//rotate
				vertices[j] = new Vector3(mesh.vertices[j].x, mesh.vertices[j].y, mesh.vertices[j].z);
				if (isChangeRotation)
				{
					// Order is rotate, then translate, then scale, so the scale also multiplies
					// the offset: position (1,0,0) with scale 2 moves vertices by 2.
					vertices[j] = Quaternion.Euler(rotation) * vertices[j];
				}
				if (isChangePosition)
				{
					vertices[j] += position;
				}
				if (isChangeScale)
				{
					vertices[j].Scale(scale);
				}
			}
			mesh.vertices = vertices;

		}	

		// Requires a ParticleSystemRenderer on the same GameObject.
		particleSystemRenderer.mesh = mesh;
 
	}

}

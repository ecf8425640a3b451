/*
 * Builds a grid of square tiles that fly from random points near a small central box out to cells
 * covering the whole screen, growing from points into overlapping squares as they go, with an
 * optional full-screen backing quad behind them. ComputeCenterValues sizes the start box, and
 * Setup builds both meshes and their GameObjects. DoUpdate, called each frame with the elapsed
 * time, rewrites the tile vertices, and Cleanup destroys what Setup made. Sizes are in screen
 * pixels, and all tiles share one mesh, so each frame needs only one vertex upload.
 */
using System;
using UnityEngine;

public class ExplodeToFullScreen : MonoBehaviour {
	public float timeToFinish;
	public Material renderMaterial;
	
	[HideInInspector]
	public GameObject explosionGO;
	[HideInInspector]
	public Mesh explosionMesh;
	[HideInInspector]
	public Vector3[] verts;
	[HideInInspector]
	public Vector2[] uvs;
	[HideInInspector]
	public int[] tris;
	[HideInInspector]
	public ExplodeUnit[] explosionUnits;
	[HideInInspector]
	public int numUnitsTotal = 1;
	public int numUnitsWide = 1;
	public int numUnitsHigh = 1;
	[HideInInspector]
	public float pixelsPerUnit;
	[HideInInspector]
	public Vector3 xPosPerUnit;
	[HideInInspector]
	public Vector3 yPosPerUnit;
	
	public int layer;
	public Vector3 position;
	public float overScaleAmt = 1.5f;
	[HideInInspector]
	public float timeSinceStart;
	
	public Color drawColor;
	public float zInCameraSpace;
	
	public bool fillBackground = true;
	public Material fillBackgroundMaterial;
	public float backgroundZ = 2.0f;
	[HideInInspector]
	public GameObject backgroundGO;
	[HideInInspector]
	public Mesh backgroundMesh;
	[HideInInspector]
	public Vector3[] backgroundVerts;
	[HideInInspector]
	public Vector2[] backgroundUvs;
	
	[HideInInspector]
	public int[] backgroundTris;
	
	public Vector3 startFromLocation;
	public float startHalfWidth;
	public float startHalfHeight;
	
	/// <summary>
	/// Can be called when nothing has been built yet, because both objects are null-checked before
	/// Destroy. The meshes and the tiles' own material copy are destroyed with them.
	/// </summary>
	public void Cleanup() {
		Destroy(explosionMesh);
		explosionMesh = null;
		if (explosionGO != null) {
			Destroy(explosionGO.renderer.material);
			Destroy(explosionGO);
		}
		explosionGO = null;
		
		Destroy(backgroundMesh);
		backgroundMesh = null;
		if (backgroundGO != null) {
			Destroy(backgroundGO);
		}
		backgroundGO = null;
	}
	
	// it is assumed that the camera orthographic size does not change
	public void ComputeCenterValues() {
		startFromLocation = Vector3.zero;
		// The start box is one ninth of the screen in each direction, so on a 1080-pixel-wide
		// screen tiles start within 60 pixels left or right of startFromLocation. If Setup runs
		// before this, the halves keep their earlier values, which are zero by default, and every
		// tile starts exactly on startFromLocation.
		startHalfWidth = Screen.width / 18.0f;
		startHalfHeight = Screen.height / 18.0f;
	}
	
	public void Setup() {
		// initialize/reset data
		Cleanup();
		// Tiles target an area 15% larger than the screen, and pixelsPerUnit takes the larger cell
		// size so square tiles cover both axes. A 1000x500 screen with 4x4 units gives cells of
		// 287.5 by 143.75, so tiles are 287.5 square and overhang vertically.
		float fullX = Screen.width * ( 1.0f + 0.15f );
		float fullY = Screen.height * ( 1.0f + 0.15f );
		float texelWidth = fullX / numUnitsWide;
		float texelHeight = fullY / numUnitsHigh;
		pixelsPerUnit = Mathf.Max( texelWidth, texelHeight );
		numUnitsTotal = numUnitsHigh * numUnitsWide;
		timeSinceStart = 0.0f;
		
		// The backing quad is 6% larger than the screen and sits at backgroundZ. It is built only
		// when fillBackground is set and a material is given; otherwise backgroundGO stays null.
		if ( fillBackground && fillBackgroundMaterial != null ) {
			backgroundVerts = new Vector3[ 4 ];
			backgroundUvs = new Vector2[ 4 ];
			backgroundTris = new int[ 6 ];
			float bgWidth = Screen.width * (1.0f+0.06f);
			float bgHeight = Screen.height * (1.0f+0.06f);
			
			backgroundVerts[0] = new Vector3( (-bgWidth / 2), (+bgHeight / 2), this.backgroundZ );
			backgroundVerts[1] = new Vector3( (+bgWidth / 2), (+bgHeight / 2), this.backgroundZ );
			backgroundVerts[2] = new Vector3( (-bgWidth / 2), (-bgHeight / 2), this.backgroundZ );
			backgroundVerts[3] = new Vector3( (+bgWidth / 2), (-bgHeight / 2), this.backgroundZ );
			
			backgroundUvs[0] = new Vector2( 0.0f, 1.0f );
			backgroundUvs[1] = new Vector2( 1.0f, 1.0f );
			backgroundUvs[2] = new Vector2( 0.0f, 0.0f );
			backgroundUvs[3] = new Vector2( 1.0f, 0.0f );
			
			backgroundTris[0] = 0;
			backgroundTris[1] = 1;
			backgroundTris[2] = 2;
			backgroundTris[3] = 2;
			backgroundTris[4] = 1;
			backgroundTris[5] = 3;
			
			backgroundMesh = new Mesh();
			backgroundMesh.vertices = backgroundVerts;
			backgroundMesh.triangles = backgroundTris;
			backgroundMesh.uv = backgroundUvs;
			backgroundMesh.RecalculateNormals();
			
			// set everything up and render
			backgroundGO = new GameObject( "ExplodeToFullScreenFillBackgroundGO" );
			backgroundGO.layer = layer;
			
			backgroundGO.transform.position = position;
			
			MeshFilter meshFilter = (MeshFilter)backgroundGO.AddComponent( typeof( MeshFilter ) );
			meshFilter.mesh = backgroundMesh;
			MeshRenderer renderer = (MeshRenderer)backgroundGO.AddComponent( typeof( MeshRenderer ) );
			
			renderer.material = fillBackgroundMaterial;
		}
		
		explosionUnits = new ExplodeUnit[ numUnitsTotal ];
		verts = new Vector3[ 4 * numUnitsTotal ];
		uvs = new Vector2[ 4 * numUnitsTotal ];
		tris = new int[ 6 * numUnitsTotal ];
		
		xPosPerUnit = new Vector3(pixelsPerUnit, 0.0f, 0.0f);
		yPosPerUnit = new Vector3(0.0f, pixelsPerUnit, 0.0f);
		
		int index = 0;
		int vertsIndex = 0;
		int trisIndex = 0;
		
		Vector3 currentStepXStart = -Vector3.right * (fullX / 2);
		Vector3 topLeftTarget, bottomLeftTarget;
		Vector3 topLeftStart;
		// Tiles are numbered column by column, index = x * numUnitsHigh + y, so with 3 rows the
		// tile in column 1, row 2 is index 5.
		for( int xStepsIndex = 0; xStepsIndex < numUnitsWide; xStepsIndex++ ) {
			currentStepXStart = -Vector3.right * (fullX / 2) + xPosPerUnit * xStepsIndex;
			for( int yStepsIndex = 0; yStepsIndex < numUnitsHigh; yStepsIndex++ ) {
				// This is the bottom edge of row y, counted down from the top: row 0 ends one tile
				// below fullY/2. So targetTopLeftPos holds the cell's lower-left corner, and
				// DoUpdate grows the quad up and right from it.
				topLeftTarget = Vector3.up * (fullY / 2) - yPosPerUnit * (yStepsIndex+1);
				
				vertsIndex = index * 4;
				trisIndex = index * 6;
				
				explosionUnits[index].topLeftIndex = vertsIndex;
				explosionUnits[index].index = index;
				
				// Each tile gets its own random start at depth zInCameraSpace, while every target
				// has z 0.
				float startX = UnityEngine.Random.Range( -startHalfWidth, startHalfWidth ) + startFromLocation.x;
				float startY = UnityEngine.Random.Range( -startHalfHeight, startHalfHeight ) + startFromLocation.y;
				topLeftStart = new Vector3(startX, startY, zInCameraSpace);
				bottomLeftTarget = currentStepXStart + topLeftTarget;
				
				explosionUnits[index].startTopLeftPos = topLeftStart;
				explosionUnits[index].targetTopLeftPos = bottomLeftTarget;
				
				// All four vertices start on one point, so each tile is invisible until DoUpdate
				// gives it size.
				verts[vertsIndex+0] = topLeftStart;
				verts[vertsIndex+1] = topLeftStart;
				verts[vertsIndex+2] = topLeftStart;
				verts[vertsIndex+3] = topLeftStart;
				
				uvs[vertsIndex+0] = new Vector2( 0.0f, 1.0f );
				uvs[vertsIndex+1] = new Vector2( 1.0f, 1.0f );
				uvs[vertsIndex+2] = new Vector2( 0.0f, 0.0f );
				uvs[vertsIndex+3] = new Vector2( 1.0f, 0.0f );
				
				tris[trisIndex+0] = vertsIndex;
				tris[trisIndex+1] = vertsIndex+1;
				tris[trisIndex+2] = vertsIndex+2;
				tris[trisIndex+3] = vertsIndex+2;
				tris[trisIndex+4] = vertsIndex+1;
				tris[trisIndex+5] = vertsIndex+3;
				
				Vector3 startToTarget = bottomLeftTarget - topLeftStart;
				explosionUnits[index].velocity = new Vector3(startToTarget.x / timeToFinish, startToTarget.y / timeToFinish, 0.0f);
				
				index++;
			}
		}
		
		explosionMesh = new Mesh();
		explosionMesh.vertices = verts;
		explosionMesh.triangles = tris;
		explosionMesh.uv = uvs;
		explosionMesh.RecalculateNormals();
		
		// set everything up and render
		explosionGO = new GameObject("ExplodeToFullScreenGO");
		explosionGO.layer = layer;
		explosionGO.transform.position = position;

		
		MeshFilter explosionMeshFilter = (MeshFilter)explosionGO.AddComponent( typeof( MeshFilter ) );
		explosionMeshFilter.mesh = explosionMesh;
		MeshRenderer explosionRenderer = (MeshRenderer)explosionGO.AddComponent( typeof( MeshRenderer ) );
		// renderMaterial is assigned and then read back through renderer.material, which Unity
		// hands out as this renderer's own copy. _MainColor is set on that copy, and Cleanup
		// destroys it.
		explosionRenderer.material = renderMaterial;
		explosionRenderer.material.SetColor( "_MainColor", drawColor );
	}
	
	public void DoUpdate( float deltaTime ) {
		if ( explosionMesh == null || explosionGO == null ) {
			return;
		}
		
		timeSinceStart += deltaTime;
		
		// Progress runs from 0 to 1 over timeToFinish and then holds at 1, so later calls leave
		// tiles at their targets. The eased value drives both position and size.
		float percentLasting	= Mathf.Clamp( timeSinceStart / timeToFinish, 0.0f, 1.0f );
		percentLasting			= MeEasing.EaseInOut( percentLasting, MeEasingType.Quadratic );
		
		Vector3 topLeftLastingPos, xStepLasting, yStepLasting;
		// Tile edges grow with progress up to overScaleAmt times pixelsPerUnit, so at the default
		// 1.5 each finished tile overhangs its right and upper neighbours by half a tile.
		xStepLasting = xPosPerUnit * percentLasting * overScaleAmt;
		yStepLasting = yPosPerUnit * percentLasting * overScaleAmt;
		
		int topLeftI	= 0;
		for( int unitsIter = 0; unitsIter < numUnitsTotal; unitsIter++ ) {
			topLeftI = explosionUnits[unitsIter].topLeftIndex;
			topLeftLastingPos = Vector3.Lerp( explosionUnits[unitsIter].startTopLeftPos,  
												explosionUnits[unitsIter].targetTopLeftPos,
												percentLasting );
			
			// Vertex 0 is the moving corner and the others add the x step, the y step or both,
			// matching Setup's triangle order. Only positions change, so Setup's triangles and UVs
			// stay valid.
			verts[topLeftI+0] = topLeftLastingPos;
			verts[topLeftI+1] = topLeftLastingPos + xStepLasting;
			verts[topLeftI+2] = topLeftLastingPos + yStepLasting;
			verts[topLeftI+3] = topLeftLastingPos + xStepLasting + yStepLasting;
		}
		
		explosionMesh.vertices = verts;
	}
}

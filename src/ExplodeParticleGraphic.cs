/*
 * Breaks a rectangular source image into a grid of quad tiles in one generated mesh and animates
 * each tile from its place in the source rectangle to its place in a target rectangle. Setup first
 * calls Cleanup to destroy any earlier mesh, material and GameObject. It then sizes the grid,
 * records start and target corners for each tile in explosionUnits, builds the mesh and creates a
 * GameObject to render it. Update advances time, moves every tile along a detour-blended path and
 * swaps to the target UVs and texture once halfway through. It also cross-fades a colour weight
 * and fades alpha near the end. The verts array is shared: Setup fills it and Update rewrites it
 * and hands it back to the mesh.
 */
using UnityEngine;

public class ExplodeParticleGraphic {
	public GameObject explosionGO;
	public Mesh explosionMesh;

	public Vector3[] verts;
	public Vector2[] uvs;
	public Vector2[] uvs2;
	public Vector2[] uvsTarget;
	/// <summary>
	/// One entry per tile, holding its vertex offset, its start and target top-left corners, its
	/// size deltas, its animation mode and its travel time.
	/// </summary>
	public ExplodeParticleData[] explosionUnits;
	public float xUVPerUnit = 0.0f;
	public float yUVPerUnit = 0.0f;
	public Vector3 xPosPerUnit = Vector3.zero;
	public Vector3 yPosPerUnit = Vector3.zero;
	public Vector3 xTargetPosPerUnit = Vector3.zero;
	public Vector3 yTargetPosPerUnit = Vector3.zero;
	public float xTargetUVPerUnit = 0.0f;
	public float yTargetUVPerUnit = 0.0f;
	public int[] tris;

	public int numUnitsTotal = 1;
	public int numUnitsWide = 1;
	public int numUnitsHigh = 1;
	public int widthInPixels;
	public int heightInPixels;
	public float width = 10.0f;
	public float height = 10.0f;
	public float timeSinceStart = 0.0f;
	public float lifeTime = 1.0f;
	public float lifeTimePercentToBeginFading = 0.85f;
	public float size = 1.0f;
	public bool isUsingSourceUvs = true;
	
	public Rect btnUV;
	public Material btnMaterial;
	public Material renderMaterial;
	public Material targetMaterial;
	public Rect targetBtnUV;
	public Texture2D shapeTexture;
	public int layer = 0;
	public Vector3 position = Vector3.zero;

	public float targetWidth = 0.0f;
	public float targetHeight = 0.0f;
	public Vector3 targetCenter = Vector3.zero;
	public Color particleColor;
	public bool isActive = false;
	public bool shrinkAtEnd = true;
	public float zInCameraSpace = -9.5f;
	/// <summary>
	/// Edge length of one tile. The tile counts come from the larger of the source and target sizes
	/// divided by this value and truncated.
	/// </summary>
	public float texelsPerUnit = 10.0f;
	public float shineContribution = 1.0f;

	public void Initialize() {

	}

	/// <summary>
	/// Destroys the renderer's material together with the object, so each Setup/Cleanup pair
	/// releases what Setup created.
	/// </summary>
	public void Cleanup() {
		GameObject.Destroy( explosionMesh );
		explosionMesh = null;
		if(explosionGO != null) {
			GameObject.Destroy( explosionGO.renderer.material );
			GameObject.Destroy( explosionGO );
		}
		explosionGO = null;
	}
	
	public void Setup() {
		Cleanup();
		isUsingSourceUvs = true;

		float maxWidth = Mathf.Max( width, targetWidth);
		float maxHeight = Mathf.Max( height, targetHeight);
		// Example: width 100, targetWidth 60 and texelsPerUnit 10 give 10 columns. A size below
		// texelsPerUnit gives zero tiles and an empty mesh.
		numUnitsWide = (int)( maxWidth / texelsPerUnit );
		numUnitsHigh = (int)( maxHeight / texelsPerUnit );
		numUnitsTotal = numUnitsHigh * numUnitsWide;

		timeSinceStart = 0.0f;
		explosionUnits = new ExplodeParticleData[numUnitsTotal];
		verts = new Vector3[4 * numUnitsTotal];
		uvs = new Vector2[4 * numUnitsTotal];
		uvs2 = new Vector2[4 * numUnitsTotal];
		uvsTarget = new Vector2[4 * numUnitsTotal];
		tris = new int[6 * numUnitsTotal];

		float halfWidth = width / 2.0f;
		float halfHeight = height / 2.0f;

		// UV and position spans of one tile. For example, a btnUV width of 0.5 over 10 columns
		// gives 0.05 per tile.
		xUVPerUnit = btnUV.width / numUnitsWide;
		yUVPerUnit = btnUV.height / numUnitsHigh;
		xTargetUVPerUnit = targetBtnUV.width / numUnitsWide;
		yTargetUVPerUnit = targetBtnUV.height / numUnitsHigh;
		xPosPerUnit = new Vector3( width / numUnitsWide, 0, 0);
		yPosPerUnit = new Vector3( 0, height / numUnitsHigh, 0);


		int unitIndex = 0;
		int vertIndex = 0;
		int triIndex = 0;
		// our own UVs and starting positions
		float minX = btnUV.xMin;
		float maxX = 0.0f;
		float minY = 0.0f;
		float maxY = 0.0f;
		// Each column is walked from y = +halfHeight downward and from btnUV.yMax downward in UV,
		// so yIndex 0 is the top row in both position and texture.
		Vector3 minLoc = - Vector3.right * halfWidth; // left edge
		Vector3 maxLoc = Vector3.zero; // right edge of the column
		Vector3 botLoc = Vector3.zero;
		Vector3 topLoc = Vector3.zero;
		Vector3 vertLoc = new Vector3(0,0, zInCameraSpace); // depth in front of the camera
		// destination UVs and positions
		float halfTargetWidth = targetWidth / 2.0f;
		float halfTargetHeight = targetHeight / 2.0f;
		Vector3 minLocTarget = - Vector3.right * halfTargetWidth  + targetCenter; // left edge around the target center
		Vector3 maxLocTarget = Vector3.zero; // right edge of the column
		Vector3 botLocTarget = Vector3.zero;
		Vector3 topLocTarget = Vector3.zero;
		xTargetPosPerUnit = new Vector3( targetWidth / numUnitsWide, 0, 0);
		yTargetPosPerUnit = new Vector3( 0, targetHeight / numUnitsHigh, 0);
		float minTargetX = targetBtnUV.xMin;
		float maxTargetX = 0.0f;
		float minTargetY = 0.0f;
		float maxTargetY = 0.0f;

		Vector3 topLeftTargetPos;
		Vector3 botRightTargetPos;

		int startingPlayAnimMode = 0;
		// Tiles are numbered column by column, so unitIndex = xIndex * numUnitsHigh + yIndex.
		for( int xIndex = 0; xIndex < numUnitsWide; xIndex++ ) {
			maxLoc = minLoc + xPosPerUnit;
			botLoc =  Vector3.up * halfHeight;
			maxLocTarget = minLocTarget + xTargetPosPerUnit;
			botLocTarget = Vector3.up * halfTargetHeight;
			
			maxX = minX + xUVPerUnit;
			minY = btnUV.yMax ;
			maxTargetX = minTargetX + xTargetUVPerUnit;
			minTargetY = targetBtnUV.yMax ;
			for( int yIndex = 0; yIndex < numUnitsHigh; yIndex++ ) {
				topLoc = botLoc - yPosPerUnit;
				topLocTarget = botLocTarget - yTargetPosPerUnit;
				
				maxY = minY - yUVPerUnit;
				maxTargetY = minTargetY - yTargetUVPerUnit;
				vertIndex = unitIndex * 4; // 4 verts per unit
				triIndex = unitIndex * 6; // 6 tri indices per unit
				explosionUnits[unitIndex].topLeftIndex = vertIndex;
				explosionUnits[unitIndex].index = unitIndex;

				// Interior tile sides are pushed out by half a tile so neighbouring quads overlap,
				// while outer borders stay on the rectangle's edge. For example, with 10-unit
				// tiles an interior quad spans 20 units and a corner quad 15.
				float leftEdge = xIndex == 0 ? 0.0f : 1.0f;
				float rightEdge = xIndex == ( numUnitsWide - 1 ) ? 0.0f : 1.0f;
				float topEdge = yIndex == ( numUnitsHigh - 1 ) ? 0.0f : 1.0f;
				float botEdge = yIndex == 0 ? 0.0f : 1.0f;
				// position and uv starting locations
				verts[vertIndex] = vertLoc + minLoc + topLoc - 0.5f * xPosPerUnit * leftEdge - 0.5f * yPosPerUnit * topEdge;// position should be the same between the two UV sets
				verts[vertIndex+1] = vertLoc + maxLoc + topLoc + 0.5f * xPosPerUnit * rightEdge -0.5f * yPosPerUnit * topEdge;
				verts[vertIndex+2] = vertLoc + minLoc + botLoc - 0.5f * xPosPerUnit * leftEdge + 0.5f * yPosPerUnit * botEdge;
				verts[vertIndex+3] = vertLoc + maxLoc + botLoc + 0.5f * xPosPerUnit * rightEdge + 0.5f * yPosPerUnit * botEdge;
				explosionUnits[unitIndex].startTopLeftPos = verts[vertIndex];
				explosionUnits[unitIndex].startBotRightDeltaPos = verts[vertIndex+3] - verts[vertIndex];
				// uv starting locations
				uvs[vertIndex]   = new Vector2( Mathf.Max( btnUV.xMin, minX - 0.5f * xUVPerUnit ), Mathf.Max(btnUV.yMin, maxY - 0.5f * yUVPerUnit) );
				uvs[vertIndex+1] = new Vector2( Mathf.Min( btnUV.xMax, maxX + 0.5f * xUVPerUnit), Mathf.Max(btnUV.yMin, maxY - 0.5f * yUVPerUnit) );
				uvs[vertIndex+2] = new Vector2( Mathf.Max( btnUV.xMin, minX - 0.5f * xUVPerUnit ), Mathf.Min(btnUV.yMax, minY + 0.5f * yUVPerUnit) );
				uvs[vertIndex+3] = new Vector2( Mathf.Min( btnUV.xMax, maxX + 0.5f * xUVPerUnit), Mathf.Min( btnUV.yMax, minY + 0.5f * yUVPerUnit) );
				// secondary uv set
				uvs2[vertIndex] = new Vector2( 0.0f, 0.5f );
				uvs2[vertIndex+1] = new Vector2( 0.5f, 0.5f );
				uvs2[vertIndex+2] = new Vector2( 0.0f, 0.0f );
				uvs2[vertIndex+3] = new Vector2( 0.5f, 0.0f );
				// triangle positions
				tris[triIndex + 0] = vertIndex;
				tris[triIndex + 1] = vertIndex + 1;
				tris[triIndex + 2] = vertIndex + 2;
				tris[triIndex + 3] = vertIndex + 2;
				tris[triIndex + 4] = vertIndex + 1;
				tris[triIndex + 5] = vertIndex + 3;

				// Modes cycle 0, 1, 2 by unitIndex. With numUnitsHigh = 3, the mode equals yIndex,
				// so every tile in a row shares a mode.
				explosionUnits[unitIndex].playAnimationMode = startingPlayAnimMode;
				startingPlayAnimMode = ( startingPlayAnimMode + 1 ) % 3;
				// destination UV mapping
				uvsTarget[vertIndex]   = new Vector2( Mathf.Max( targetBtnUV.xMin, minTargetX - 0.5f * xTargetUVPerUnit ), Mathf.Max(targetBtnUV.yMin, maxTargetY - 0.5f * yTargetUVPerUnit) );
				uvsTarget[vertIndex+1] = new Vector2( Mathf.Min( targetBtnUV.xMax, maxTargetX + 0.5f * xTargetUVPerUnit), Mathf.Max(targetBtnUV.yMin, maxTargetY - 0.5f * yTargetUVPerUnit) );
				uvsTarget[vertIndex+2] = new Vector2( Mathf.Max( targetBtnUV.xMin, minTargetX - 0.5f * xTargetUVPerUnit ), Mathf.Min(targetBtnUV.yMax, minTargetY + 0.5f * yTargetUVPerUnit) );
				uvsTarget[vertIndex+3] = new Vector2( Mathf.Min( targetBtnUV.xMax, maxTargetX + 0.5f * xTargetUVPerUnit), Mathf.Min( targetBtnUV.yMax, minTargetY + 0.5f * yTargetUVPerUnit) );

				topLeftTargetPos = vertLoc + minLocTarget + topLocTarget - 0.5f * xTargetPosPerUnit * leftEdge - 0.5f * yTargetPosPerUnit * topEdge;
				botRightTargetPos = vertLoc + maxLocTarget + botLocTarget + 0.5f * xTargetPosPerUnit * rightEdge + 0.5f * yTargetPosPerUnit * botEdge;
				explosionUnits[unitIndex].targetTopLeftPos = topLeftTargetPos;
				explosionUnits[unitIndex].targetBotRightDeltaPos = botRightTargetPos - topLeftTargetPos;
				// Fraction of the eased lifetime at which this tile reaches its target. Update
				// divides by it and clamps, so 0.5 means arrival when the eased time reaches 0.5.
				explosionUnits[unitIndex].targetPercentTravelTime = UnityEngine.Random.Range(0.3f, 0.9f );
				// The start-to-target distance sets how far the random detour point may stray in
				// modes 0 and 2.
				Vector3 targetDelta = topLeftTargetPos - explosionUnits[unitIndex].startTopLeftPos;
				if( explosionUnits[unitIndex].playAnimationMode == 0 ) { // radial explode waver
					explosionUnits[unitIndex].randTargetTopLeftPos = new Vector3( topLeftTargetPos.x + UnityEngine.Random.Range(-targetDelta.x, targetDelta.x), topLeftTargetPos.y + UnityEngine.Random.Range(-targetDelta.y/2.0f, targetDelta.y/2.0f), zInCameraSpace );
				} else if( explosionUnits[unitIndex].playAnimationMode == 1 ) { // edge blast
					// Mode 1 strays up to twice the source width sideways and uses a narrower
					// vertical range between -dy/2 and -dy/4.
					explosionUnits[unitIndex].randTargetTopLeftPos = new Vector3( topLeftTargetPos.x + UnityEngine.Random.Range(-width * 2.0f, width * 2.0f), topLeftTargetPos.y + UnityEngine.Random.Range(-targetDelta.y/2.0f, -targetDelta.y/4.0f), zInCameraSpace ); // random path
				} else { // static explode
					explosionUnits[unitIndex].randTargetTopLeftPos = new Vector3( topLeftTargetPos.x + UnityEngine.Random.Range(-targetDelta.x, targetDelta.x), topLeftTargetPos.y + UnityEngine.Random.Range(-targetDelta.y, targetDelta.y), zInCameraSpace );
				}
				
				// The lower edge of this tile becomes the upper boundary of the next one down. The
				// same holds for UVs and for target positions.
				botLoc = topLoc;
				botLocTarget = topLocTarget;
				
				minY = maxY;
				minTargetY = maxTargetY;
				
				unitIndex++;
			}
			
			// Moves on to the next column, whose left edge is this column's right edge.
			minX = maxX;
			minTargetX = maxTargetX;
			
			minLoc = maxLoc;
			minLocTarget = maxLocTarget;
		}

		// The mesh starts with the source UVs. uvsTarget is kept aside until Update swaps it in.
		explosionMesh = new Mesh();
		explosionMesh.vertices = verts;
		explosionMesh.triangles = tris;
		explosionMesh.uv = uvs;
		explosionMesh.uv2 = uvs2;
		explosionMesh.RecalculateNormals();

		// Vertices are built around the origin, so this position places the whole grid.
		explosionGO = new GameObject("A_ExplodeParticleGraphic");
		explosionGO.layer = layer;
		explosionGO.transform.position = position;
		MeshFilter meshFilter = explosionGO.AddComponent<MeshFilter>();
		meshFilter.mesh = explosionMesh;
		
		MeshRenderer myRenderer = explosionGO.AddComponent<MeshRenderer>();
		// Colour weight starts at 0 and final alpha at 1. Update then drives both through the
		// material set here.
		myRenderer.material = renderMaterial;
		myRenderer.material.mainTexture = btnMaterial.mainTexture;
		myRenderer.material.SetColor("_Color", particleColor);
		myRenderer.material.SetFloat( "_FinalAlpha", 1.0f );
		myRenderer.material.SetFloat( "_ColorWeight", 0.0f );
		myRenderer.material.SetFloat( "_ShineWeight", shineContribution );
	}
	
	/// <summary>
	/// Does nothing until Setup has built the mesh and GameObject. animParam is not clamped, so
	/// progress past lifeTime is left to the caller.
	/// </summary>
	public void Update( float deltaTime ) {
		if( explosionMesh == null || explosionGO == null ) {
			return;
		}
		
		timeSinceStart += deltaTime;
		float animParam = timeSinceStart / lifeTime;
		float animParamEased = MeEasing.EaseInOut( animParam, MeEasingType.Quadratic );
		float colorWeight = 0.0f;
		// The UV and texture swap happens once, on the first tick past halfway. colorWeight rises
		// over the first half and falls over the second: at 0.25 and at 0.75 the input before
		// easing is 0.5 in both cases.
		if( animParam > 0.5f && isUsingSourceUvs ) {
			isUsingSourceUvs = false;
			colorWeight = MeEasing.EaseInOut( 1.0f - (animParam - 0.5f) * 2.0f, MeEasingType.Quadratic );
			explosionMesh.uv = uvsTarget;
			explosionGO.renderer.material.mainTexture = targetMaterial.mainTexture;
		} else {
			colorWeight = MeEasing.EaseInOut( animParam > 0.5f ? 1.0f - (animParam - 0.5f) * 2.0f : animParam * 2.0f, MeEasingType.Quadratic );
		}
		explosionGO.renderer.material.SetFloat( "_ColorWeight", colorWeight );
		
		// With the start at 0.85, an animParam of 0.925 gives 1 - 0.075/0.15 = 0.5 before easing.
		if( animParam > lifeTimePercentToBeginFading ) {
			float fadeInOut = 1.0f - (animParam - lifeTimePercentToBeginFading ) / (1.0f - lifeTimePercentToBeginFading);
			fadeInOut = MeEasing.EaseInOut( fadeInOut, MeEasingType.Quadratic );
			explosionGO.renderer.material.SetFloat( "_FinalAlpha", fadeInOut );
		}
		
		Vector3 topLeftPos;
		Vector3 botRightDeltaPos;
		Vector3 detourPos;
		int vertIndex = 0;
		float particlePercentTime = 0.0f;
		for( int index = 0; index < numUnitsTotal; index++ ) {
			vertIndex = explosionUnits[index].topLeftIndex;
			// Example: an eased time of 0.3 with a travel time of 0.6 gives 0.5. From eased time
			// 0.6 onward the tile is clamped at its target.
			particlePercentTime = Mathf.Clamp( animParamEased / explosionUnits[index].targetPercentTravelTime, 0.0f, 1.0f);
			// Tile size follows the shared eased time, not the tile's own travel fraction.
			botRightDeltaPos = Vector3.Lerp( explosionUnits[index].startBotRightDeltaPos, explosionUnits[index].targetBotRightDeltaPos, animParamEased );
			if( explosionUnits[index].playAnimationMode == 0 ) { // radial explode waver
				particlePercentTime = MeEasing.EaseInOut( particlePercentTime, MeEasingType.Quadratic );
				// Blending the detour line into the straight line by the same t gives S +
				// (R-S)t(1-t) + (T-S)t², a curve through the random point's pull. At t = 0.5 it
				// gives S + 0.25(R-S) + 0.25(T-S). The three modes differ only in the easing curve
				// used.
				detourPos = Vector3.Lerp( explosionUnits[index].startTopLeftPos, explosionUnits[index].randTargetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( explosionUnits[index].startTopLeftPos, explosionUnits[index].targetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( detourPos, topLeftPos, particlePercentTime );
			} else if( explosionUnits[index].playAnimationMode == 1 ) { // static edge blast
				particlePercentTime = MeEasing.EaseInOut( particlePercentTime, MeEasingType.Quintic );
				detourPos = Vector3.Lerp( explosionUnits[index].startTopLeftPos, explosionUnits[index].randTargetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( explosionUnits[index].startTopLeftPos, explosionUnits[index].targetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( detourPos, topLeftPos, particlePercentTime );
			} else { // static blast UP
				particlePercentTime = MeEasing.EaseInOut( particlePercentTime, MeEasingType.Quartic );
				detourPos = Vector3.Lerp( explosionUnits[index].startTopLeftPos, explosionUnits[index].randTargetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( explosionUnits[index].startTopLeftPos, explosionUnits[index].targetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( detourPos, topLeftPos, particlePercentTime );
			}
			// Quads are rebuilt axis-aligned from the top-left corner and the size delta, in the
			// vertex order the triangles expect.
			verts[vertIndex+0] = topLeftPos;
			verts[vertIndex+1] = topLeftPos + new Vector3( botRightDeltaPos.x, 0, 0);
			verts[vertIndex+2] = topLeftPos + new Vector3( 0, botRightDeltaPos.y, 0);
			verts[vertIndex+3] = topLeftPos + botRightDeltaPos;
		}

		// The array is assigned back so the mesh picks up the moved vertices.
		explosionMesh.vertices = verts;
	}
}

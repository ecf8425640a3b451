/*
 * Breaks a button image into a grid of overlapping textured quads that move from their place on
 * the button toward points read from a particle data file, shrinking and blending toward
 * particleColor. Setup builds the grid, loads the points, and creates one mesh and GameObject.
 * Update, called with each frame's elapsed time, moves and resizes every quad and ramps the colour
 * weight. It is a plain class, not a component, so the caller must drive Update and call Cleanup,
 * and Destroy is reached through UnityEngine.Object.
 */
using System;
using System.IO;
using UnityEngine;

public class ExplosiveUIControl {
	public float size = 1.0f;
	public float texelsPerUnit = 10;
	public float width = 10.0f;
	public float height = 10.0f;
	
	public int numUnitsTotal = 1;
	public int numUnitsWide = 1;
	public int numUnitsHigh = 1;
	
	public float targetSizeMultiplier = 1.0f;
	
	public GameObject explosionGO;
	public Mesh explosionMesh;
	public Vector3[] verts;
	public Vector2[] uvs;
	public Vector2[] uvs2;
	public ExplosiveUIUnit[] explosionUnits;
	public float xUVPerUnit;
	public float yUVPerUnit;
	public Vector3 xPosPerUnit;
	public Vector3 yPosPerUnit;
	
	public int[] tris;
	
	public int widthInPixels;
	public int heightInPixels;
	
	public float timeSinceStart;
	public float lifeTime = 1.0f;
	public bool blendToColor = true;
	public float percentTimeUntilShapeFinished = 0.25f;
	public float percentageTimeUntilColored = 0.25f;
	
	public MeditationBase medToChangeTo;
	
	public Rect btnUV;
	
	public Material btnMaterial;
	public Material renderMaterial;
	public Texture2D shapeTexture;
	
	public int layer;
	public Vector3 position;
	
	public string dataFileName;
	public Color particleColor;
	
	public void Cleanup() {
		UnityEngine.Object.Destroy(explosionMesh);
		explosionMesh = null;
		if (explosionGO != null) {
			UnityEngine.Object.Destroy(explosionGO.renderer.material);
			UnityEngine.Object.Destroy(explosionGO);
		}
		explosionGO = null;
	}
	
	public void Setup() {
		// initialize/reset data
		Cleanup();
	
		// Counts are truncated, so width 100 with 10 texels gives 10 columns. Width 105 also gives
		// 10 columns, but each cell widens to 10.5, because cell size is width divided by the
		// count.
		numUnitsWide = (int)(width / texelsPerUnit);
		numUnitsHigh = (int)(height / texelsPerUnit);
		numUnitsTotal = numUnitsHigh * numUnitsWide;
		timeSinceStart = 0.0f;
		
		explosionUnits = new ExplosiveUIUnit[ numUnitsTotal ];
		verts = new Vector3[ 4 * numUnitsTotal ];
		uvs = new Vector2[ 4 * numUnitsTotal ];
		uvs2 = new Vector2[ 4 * numUnitsTotal ];
		tris = new int[ 6 * numUnitsTotal ];
		
		float halfWidth = width / 2.0f;
		float halfHeight = height / 2.0f;
		xUVPerUnit = btnUV.width / numUnitsWide;
		yUVPerUnit = btnUV.height / numUnitsHigh;
		xPosPerUnit = new Vector3(width / numUnitsWide, 0.0f, 0.0f);
		yPosPerUnit = new Vector3(0.0f, height / numUnitsHigh, 0.0f);
		
		int indexOfOverallStep = 0;
		
		int numPointsInFile = 0;
		byte[] dataBytes = null;
		string prefabFileName = MeUtils.PARTICLE_FILE_PREFIX + this.dataFileName;
		
		string fileNameExtended = prefabFileName + ".bytes";
		string fullFilePath = Application.dataPath + Path.DirectorySeparatorChar + "Resources" + Path.DirectorySeparatorChar + fileNameExtended;
		
		bool useResourcesLoad	= false;
		bool calculateOLDWay	= false;
		
		if( !useResourcesLoad ) {
			try {
				// The asset's bytes are read as (x, y) pairs, so an odd trailing byte is ignored.
				// A missing asset or a thrown exception leaves no data, and every quad later
				// targets the origin.
				TextAsset asset = Resources.Load( prefabFileName ) as TextAsset;
				if ( asset != null ) {
					dataBytes = asset.bytes;
					numPointsInFile = dataBytes.Length / 2;
				}
				else {
					numPointsInFile = 0;
				}
			}
			catch( Exception e ) {
				Debug.Log( "FAILED to load particle file with error[" + e.GetType() + "]. Skipping" );
			}
		}
		
		bool foundPointsInFile = false;
		
		// The larger side times targetSizeMultiplier sets the square that the file's points spread
		// over.
		float pixelsToUse = (height > width ? height : width) * targetSizeMultiplier;
		float halfPixelsToUse = pixelsToUse / 2;
		
		int vertsIndex = 0;
		int trisIndex= 0;
		Vector3 nextStepXStart, topLeftTarget, bottomLeftTarget;
		float exactXInPixels = 0.0f;
		float exactYInPixels = 0.0f;
		int exactRandomIndexChosen = 0;
		float bottomLeftTargetU, bottomLeftTargetV;
		float topRightTargetU, topRightTargetV;
		Vector3 currentStepXStart = -Vector3.right * halfWidth;
		bottomLeftTargetU = btnUV.xMin;
		for( int xStepsIndex = 0; xStepsIndex < numUnitsWide; xStepsIndex++ ) {
			nextStepXStart = currentStepXStart + xPosPerUnit;
			topLeftTarget = Vector3.up * halfHeight;
			
			// U steps right per column, while V starts at btnUV.yMax and falls per row, because
			// rows are built from the top down.
			topRightTargetU = bottomLeftTargetU + xUVPerUnit;
			bottomLeftTargetV = btnUV.yMax;
			
			for ( int yStepsIndex = 0; yStepsIndex < numUnitsHigh; yStepsIndex++ ) {
				bottomLeftTarget = topLeftTarget - yPosPerUnit;
				topRightTargetV = bottomLeftTargetV - yUVPerUnit;
				
				vertsIndex = indexOfOverallStep * 4;
				trisIndex = indexOfOverallStep * 6;
				
				explosionUnits[indexOfOverallStep].topLeftIndex = vertsIndex;
				explosionUnits[indexOfOverallStep].index = indexOfOverallStep;
					
				// Each quad is padded by half a cell on every side, so it spans two cells and
				// overlaps its neighbours. startTopLeftPos is the unpadded corner; Update pads it.
				verts[vertsIndex+0] = currentStepXStart + bottomLeftTarget 
									- 0.5f * xPosPerUnit 
									- 0.5f * yPosPerUnit;
				verts[vertsIndex+1] = nextStepXStart + bottomLeftTarget 
									+ 0.5f * xPosPerUnit 
									- 0.5f * yPosPerUnit;
				verts[vertsIndex+2] = currentStepXStart + topLeftTarget 
									- 0.5f * xPosPerUnit 
									+ 0.5f * yPosPerUnit;
				verts[vertsIndex+3] = nextStepXStart + topLeftTarget 
									+ 0.5f * xPosPerUnit 
									+ 0.5f * yPosPerUnit;
				
				explosionUnits[indexOfOverallStep].startTopLeftPos = currentStepXStart + bottomLeftTarget;

				// Padded UVs are clamped to btnUV, so edge quads extend past the button but never
				// sample outside its region of the texture.
				uvs[vertsIndex+0] = new Vector2( Mathf.Max( btnUV.xMin, bottomLeftTargetU-0.5f*xUVPerUnit ), 
									Mathf.Max( btnUV.yMin, topRightTargetV-0.5f*yUVPerUnit ) );
				uvs[vertsIndex+1] = new Vector2( Mathf.Min( btnUV.xMax, topRightTargetU+0.5f*xUVPerUnit ), 
									Mathf.Max( btnUV.yMin, topRightTargetV-0.5f*yUVPerUnit ) );
				uvs[vertsIndex+2] = new Vector2( Mathf.Max( btnUV.xMin, bottomLeftTargetU-0.5f*xUVPerUnit ), 
									Mathf.Min( btnUV.yMax, bottomLeftTargetV+0.5f*yUVPerUnit ) );
				uvs[vertsIndex+3] = new Vector2( Mathf.Min( btnUV.xMax, topRightTargetU+0.5f*xUVPerUnit ), 
									Mathf.Min( btnUV.yMax, bottomLeftTargetV+0.5f*yUVPerUnit ) );
				
				uvs2[vertsIndex+0] = new Vector2( 0.0f, 0.5f );
				uvs2[vertsIndex+1] = new Vector2( 0.5f, 0.5f );
				uvs2[vertsIndex+2] = new Vector2( 0.0f, 0.0f );
				uvs2[vertsIndex+3] = new Vector2( 0.5f, 0.0f );
				
				tris[trisIndex+0] = vertsIndex;
				tris[trisIndex+1] = vertsIndex+1;
				tris[trisIndex+2] = vertsIndex+2;
				tris[trisIndex+3] = vertsIndex+2;
				tris[trisIndex+4] = vertsIndex+1;
				tris[trisIndex+5] = vertsIndex+3;
				
				if( numPointsInFile > 0 && dataBytes != null ) {
					foundPointsInFile = true;

					// Cells pick points with replacement, so several cells can share a target.
					// Byte 0 maps to -pixelsToUse/2 and 255 to +pixelsToUse/2, so with pixelsToUse
					// 100 the bytes (0, 255) give (-50, 50).
					exactRandomIndexChosen = UnityEngine.Random.Range( 0, numPointsInFile ); 
					exactXInPixels = dataBytes[exactRandomIndexChosen * 2 + 0]*(pixelsToUse/255.0f) - halfPixelsToUse;
					exactYInPixels = dataBytes[exactRandomIndexChosen * 2 + 1]*(pixelsToUse/255.0f) - halfPixelsToUse;
					explosionUnits[indexOfOverallStep].targetTopLeftPos = new Vector3( exactXInPixels, exactYInPixels, 0.0f );
				} 
				
				// Without file data every target is the object's origin, so the quads collapse to
				// the centre.
				if ( !foundPointsInFile ){
					explosionUnits[indexOfOverallStep].targetTopLeftPos = Vector3.zero;
				}
				
				
				indexOfOverallStep++;
				
				// A row's bottom becomes the next row's top, and each column's right edge becomes
				// the next column's start, so cells tile with no gaps.
				topLeftTarget = bottomLeftTarget;
				bottomLeftTargetV = topRightTargetV;
			}
			currentStepXStart = nextStepXStart;
			bottomLeftTargetU = topRightTargetU;
		}

		explosionMesh = new Mesh();
		explosionMesh.vertices = verts;
		explosionMesh.triangles = tris;
		explosionMesh.uv = uvs;
		explosionMesh.uv2 = uvs2;
		explosionMesh.RecalculateNormals();
		
		// set everything up and render
		explosionGO = new GameObject("ExplosionUIGO");
		explosionGO.layer = layer;
		explosionGO.transform.position = position;
		
		MeshFilter meshFilter = (MeshFilter)explosionGO.AddComponent( typeof( MeshFilter ) );
		meshFilter.mesh = explosionMesh;
		MeshRenderer renderer = (MeshRenderer)explosionGO.AddComponent( typeof( MeshRenderer ) );
		
		// The button texture goes onto renderMaterial so that UVs taken from btnUV sample the
		// button image. _ColorWeight starts at 0 and is raised by Update.
		renderMaterial.mainTexture = btnMaterial.mainTexture;
		renderer.material = renderMaterial;
		renderer.material.SetColor( "_Color", particleColor );
		renderer.material.SetFloat( "_FinalAlpha", 1.0f );
		renderer.material.SetFloat( "_ColorWeight", 0.0f );
	}
	
	public void Update( float deltaTime ) {
		if ( explosionMesh == null || explosionGO == null ) {
			return;
		}
		
		timeSinceStart += deltaTime;
		
		
		// Movement and size run on separate clocks. percentToUse reaches 1 after
		// percentTimeUntilShapeFinished of lifeTime (0.25 s with the defaults). The size factor
		// eases 1 minus the fraction of the whole lifeTime gone, so quads keep shrinking after
		// they arrive.
		float percentLasting	= timeSinceStart / lifeTime;
		float percent	= Mathf.Clamp( timeSinceStart / (lifeTime * percentTimeUntilShapeFinished), 0.0f, 1.0f );
		float percentToUse	= MeEasing.EaseInOut( percent, MeEasingType.Quadratic );
		percentLasting = MeEasing.EaseInOut( 1.0f - percentLasting, MeEasingType.Quadratic );
		
		Vector3 topLeftLastingPos, xStepLasting, yStepLasting;
		xStepLasting = xPosPerUnit * percentLasting;
		yStepLasting = yPosPerUnit * percentLasting;
		
		int topLeftI = 0;
		for( int unitsIter = 0; unitsIter < numUnitsTotal; unitsIter++ ) {
			topLeftI = explosionUnits[unitsIter].topLeftIndex;
			topLeftLastingPos = Vector3.Lerp( explosionUnits[unitsIter].startTopLeftPos,
												explosionUnits[unitsIter].targetTopLeftPos,
												percentToUse );
			
			// Each quad spans twice the scaled cell, from half a step before the corner to one and
			// a half steps after, the same padding Setup uses.
			verts[topLeftI+0] = topLeftLastingPos
									- 0.5f * xStepLasting
									- 0.5f * yStepLasting;
			verts[topLeftI+1] = topLeftLastingPos + xStepLasting + 0.5f * xStepLasting
									- 0.5f * yStepLasting;
			verts[topLeftI+2] = topLeftLastingPos + yStepLasting 
									- 0.5f * xStepLasting
									+ 0.5f * yStepLasting;
			verts[topLeftI+3] = topLeftLastingPos + xStepLasting + yStepLasting
									+ 0.5f * xStepLasting
									+ 0.5f * yStepLasting;
		}
		
		explosionMesh.vertices = verts;
		
		if ( blendToColor ) {
			// A zero fraction is skipped to avoid dividing by zero, leaving _ColorWeight at 0.
			// Otherwise the weight rises from 0 to 1 over that fraction of lifeTime.
			if ( percentageTimeUntilColored != 0.0f ) {
				float percentageToColor = Mathf.Clamp ( (timeSinceStart) / (lifeTime * percentageTimeUntilColored), 0.0f, 1.0f );
				explosionGO.renderer.material.SetFloat( "_ColorWeight", percentageToColor );
			}
		}
	}
}

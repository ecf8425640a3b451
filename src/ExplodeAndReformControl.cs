/*
 * Breaks a textured rectangle into a grid of quads held in one mesh, flies every quad from its
 * place in a source rectangle to its place in a target rectangle, and swaps to the target texture
 * halfway through. Setup clears any earlier mesh and sizes the grid. It then fills each piece's
 * start, target and detour data in explosionUnits, along with the vertex, UV and triangle arrays,
 * and builds the mesh and its GameObject. Update must then be called every frame with the elapsed
 * time; it advances timeSinceStart, drives the shader weights and rewrites the shared verts array
 * from the stored piece data. Cleanup destroys what Setup created, and Setup calls it first, so
 * Setup can be repeated.
 */
using UnityEngine;
using System;

public class ExplodeAndReformControl
{
	/// <summary>
	/// Grid size in pieces; Setup recomputes all three from the rectangle sizes, so values set
	/// beforehand are overwritten.
	/// </summary>
	public int numUnitsTotal = 1;
	public int numUnitsWide = 1;
	public int numUnitsHigh = 1;

	public float size = 1.0f;

	public GameObject	explosionGO;
	public Mesh			explosionMesh;

	public Vector3[]	verts;
	public Vector2[]	uvs;
	public Vector2[]	uvs2;
	public Vector2[]	uvsTarget;

	public ExplodeAndReformUnit[]	explosionUnits;

	/// <summary>
	/// Per-piece steps in source UV space, source positions, target positions and target UV space,
	/// filled by Setup by dividing each rectangle's size by the piece counts.
	/// </summary>
	public float	xUVPerUnit;
	public float	yUVPerUnit;
	public Vector3	xPosPerUnit;
	public Vector3	yPosPerUnit;
	public Vector3	xTargetPosPerUnit;
	public Vector3	yTargetPosPerUnit;
	public float	xTargetUVPerUnit;
	public float	yTargetUVPerUnit;

	public int[] tris;
	public int widthInPixels,heightInPixels;

	public float timeSinceStart;

	public bool isUsingSourceUvs = true;

	public bool shrinkAtEnd = true;

	public Rect btnUV;
	public Material btnMaterial;
	public Material renderMaterial;
	public Material targetMaterial;
	public Rect targetBtnUV;

	public Texture2D shapeTexture;
	public int layer;
	public Vector3 position;

	/// <summary>
	/// Local z given to every vertex and every detour point, so the whole mesh lies in one plane at
	/// this depth before the GameObject's position is applied.
	/// </summary>
	public float zInCameraSpace = -9.5f;

	/// <summary>
	/// Side length of one piece, in the same units as width and height.
	/// </summary>
	public float texelsPerUnit = 10.0f;

	public float width = 10f;
	public float height = 10f;

	public float targetWidth;
	public float targetHeight;

	public Vector3 targetCenter;

	/// <summary>
	/// lifeTime is in the same units as the deltaTime passed to Update;
	/// lifeTimePercentToBeginFading is the fraction of it after which _FinalAlpha starts to fall.
	/// </summary>
	public float lifeTime = 1.0f;
	public float lifeTimePercentToBeginFading = .85f;

	public Color particleColor; 
	public float shineContribution = 1.0f;

	/// <summary>
	/// Clears the references after destroying, so Update returns early until Setup runs again.
	/// </summary>
	public void Cleanup ()
	{
		GameObject.Destroy( explosionMesh );
		explosionMesh = null;
		if ( explosionGO != null )
		{
			GameObject.Destroy( explosionGO.renderer.material );
			GameObject.Destroy( explosionGO );
		}
		
		explosionGO = null;
	}

	public void Setup()
	{
		Cleanup();

		isUsingSourceUvs = true;

		float maxWidth = Mathf.Max( width, targetWidth );
		float maxHeight = Mathf.Max( height, targetHeight );

		// Both rectangles share one grid, sized from the larger of each dimension and truncated:
		// width 100, targetWidth 60 and texelsPerUnit 10 give 10 pieces across, and 105 would also
		// give 10.
		numUnitsWide = (int) ( maxWidth / texelsPerUnit );
		numUnitsHigh = (int) ( maxHeight / texelsPerUnit );

		numUnitsTotal = numUnitsHigh * numUnitsWide;

		timeSinceStart = 0.0f;
		
		explosionUnits = new ExplodeAndReformUnit[ numUnitsTotal ];
		verts = new Vector3[ 4 * numUnitsTotal ];
		uvs = new Vector2[ 4 * numUnitsTotal ];
		uvs2 = new Vector2[ 4 * numUnitsTotal ];
		uvsTarget = new Vector2[ 4 * numUnitsTotal ];
		tris = new int[ 6 * numUnitsTotal ];

		float halfWidth = width / 2.0f;
		float halfHeight = height / 2.0f;
		
		// Steps come from each rectangle's own size rather than from texelsPerUnit, so the pieces
		// span all of btnUV, targetBtnUV and both rectangles even when the count was truncated.
		xUVPerUnit = btnUV.width / numUnitsWide;
		yUVPerUnit = btnUV.height / numUnitsHigh;

		xTargetUVPerUnit = targetBtnUV.width / numUnitsWide;
		yTargetUVPerUnit = targetBtnUV.height / numUnitsHigh;

		xPosPerUnit = new Vector3( width / numUnitsWide, 0.0f, 0.0f );
		yPosPerUnit = new Vector3( 0.0f, height / numUnitsHigh, 0.0f );

		int index = 0;
		int indexVert = 0;
		int indexTri = 0;

		float currentUVXMin;
		float currentUVXMax;
		float currentUVYMin;
		float currentUVYMax;

		float currentTargetUVXMin;
		float currentTargetUVXMax;
		float currentTargetUVYMin;
		float currentTargetUVYMax;
		
		Vector3 currentRightPos;
		// Columns run left to right from x = -halfWidth, and rows start at y = +halfHeight in each
		// column and step downwards, so the source rectangle is centred on the local origin;
		// target columns start from targetCenter instead.
		Vector3 currentLeftPos = -Vector3.right * halfWidth;

		Vector3 currentTopPos;
		Vector3 currentBotPos;

		Vector3 vecZInCameraSpace = new Vector3( 0.0f, 0.0f, zInCameraSpace );
		
		float halfEndWidth = targetWidth / 2.0f;
		float halfEndHeight = targetHeight / 2.0f;

		Vector3 currentRightTargetPos;
		Vector3 currentLeftTargetPos = -Vector3.right * halfEndWidth + targetCenter;
		Vector3 currentTopTargetPos;
		Vector3 currentBotTargetPos;

		xTargetPosPerUnit = new Vector3( targetWidth / numUnitsWide, 0.0f, 0.0f );
		yTargetPosPerUnit = new Vector3( 0.0f, targetHeight / numUnitsHigh, 0.0f );

		int playAnimationModeIdx = 0;

		currentUVXMin = btnUV.xMin;
		currentTargetUVXMin = targetBtnUV.xMin;

		for ( int i = 0; i < numUnitsWide; ++i )
		{
			currentRightPos = currentLeftPos + xPosPerUnit;
			currentBotPos = Vector3.up * halfHeight;

			currentRightTargetPos = currentLeftTargetPos + xTargetPosPerUnit;
			currentBotTargetPos = Vector3.up * halfEndHeight;

			currentUVXMax = currentUVXMin + xUVPerUnit;
			// UVs restart at the top of each rect for every column and step down with the rows,
			// matching the positions.
			currentUVYMax = btnUV.yMax;
			currentTargetUVXMax = currentTargetUVXMin + xTargetUVPerUnit;
			currentTargetUVYMax = targetBtnUV.yMax;

			for ( int j = 0; j < numUnitsHigh; ++j )
			{
				currentTopPos = currentBotPos - yPosPerUnit;
				currentTopTargetPos = currentBotTargetPos - yTargetPosPerUnit;

				currentUVYMin = currentUVYMax - yUVPerUnit;
				currentTargetUVYMin = currentTargetUVYMax - yTargetUVPerUnit;

				// Pieces are stored column by column: with 3 rows, the piece in column 1, row 2 is
				// index 5, its vertices are 20 to 23 and its triangle entries are 30 to 35.
				index = i * numUnitsHigh + j;
				indexVert = index * 4;
				indexTri = index * 6;

				explosionUnits[ index ].topLeftIndex = indexVert;
				explosionUnits[ index ].index = index;

				// Flags are 0 at the outer border and 1 inside; inner edges are pushed out by half
				// a piece so neighbours overlap and no seams appear while moving. Top and bottom
				// follow the vertex names, where top left is vertex 0 on the row's lower edge, so
				// j = 0, the highest row, gets the botEdge flag of 0.
				float leftEdge = i == 0 ? 0.0f : 1.0f;
				float rightEdge = i == ( numUnitsWide - 1 ) ? 0.0f : 1.0f;
				float topEdge = j == ( numUnitsHigh - 1 ) ? 0.0f : 1.0f;
				float botEdge = j == 0 ? 0.0f : 1.0f;
				
				verts[ indexVert ] = vecZInCameraSpace + currentLeftPos + currentTopPos - 0.5f * xPosPerUnit * leftEdge - 0.5f * yPosPerUnit * topEdge;
				verts[ indexVert + 1 ] = vecZInCameraSpace + currentRightPos + currentTopPos + 0.5f * xPosPerUnit * rightEdge - 0.5f * yPosPerUnit * topEdge;
				verts[ indexVert + 2 ] = vecZInCameraSpace + currentLeftPos + currentBotPos - 0.5f * xPosPerUnit * leftEdge + 0.5f * yPosPerUnit * botEdge;
				verts[ indexVert + 3 ] = vecZInCameraSpace + currentRightPos + currentBotPos + 0.5f * xPosPerUnit * rightEdge + 0.5f * yPosPerUnit * botEdge;

				// Only the top-left vertex and the diagonal to the bottom-right are kept; Update
				// rebuilds all four corners from them, so each quad stays an axis-aligned
				// rectangle.
				explosionUnits[ index ].startTopLeftPos = verts[ indexVert ];
				explosionUnits[ index ].startBotRightDeltaPos = verts[ indexVert + 3 ] - verts[ indexVert ];

				// UVs are widened by half a piece to match the widened vertices, then clamped to
				// btnUV so border pieces never sample outside the source rect.
				uvs[ indexVert ] = new Vector2( Mathf.Max( btnUV.xMin, currentUVXMin - 0.5f * xUVPerUnit ), Mathf.Max( btnUV.yMin, currentUVYMin - 0.5f * yUVPerUnit ) );
				uvs[ indexVert + 1 ] = new Vector2( Mathf.Min( btnUV.xMax, currentUVXMax + 0.5f * xUVPerUnit ), Mathf.Max( btnUV.yMin, currentUVYMin - 0.5f * yUVPerUnit ) );
				uvs[ indexVert + 2 ] = new Vector2( Mathf.Max( btnUV.xMin, currentUVXMin - 0.5f * xUVPerUnit ), Mathf.Min( btnUV.yMax, currentUVYMax + 0.5f * yUVPerUnit ) );
				uvs[ indexVert + 3 ] = new Vector2( Mathf.Min( btnUV.xMax, currentUVXMax + 0.5f * xUVPerUnit ), Mathf.Min( btnUV.yMax, currentUVYMax + 0.5f * yUVPerUnit ) );

				// Every quad gets the same second UV set spanning 0 to 0.5, whatever its place in
				// the grid.
				uvs2[ indexVert ] = new Vector2( 0.0f, 0.5f );
				uvs2[ indexVert + 1 ] = new Vector2( 0.5f, 0.5f );
				uvs2[ indexVert + 2 ] = new Vector2( 0.0f, 0.0f );
				uvs2[ indexVert + 3 ] = new Vector2( 0.5f, 0.0f );
				
				// Two triangles per quad, 0-1-2 and 2-1-3, share the edge between vertices 1 and
				// 2.
				tris[ indexTri ] = indexVert;
				tris[ indexTri + 1 ] = indexVert + 1;
				tris[ indexTri + 2 ] = indexVert + 2;
				tris[ indexTri + 3 ] = indexVert + 2;
				tris[ indexTri + 4 ] = indexVert + 1;
				tris[ indexTri + 5 ] = indexVert + 3;

				// Modes cycle 0, 1, 2 in creation order, so indices 0, 3 and 6 use mode 0, indices
				// 1, 4 and 7 use mode 1, and so on.
				explosionUnits[ index ].playAnimationMode = playAnimationModeIdx;
				playAnimationModeIdx = ( playAnimationModeIdx + 1 ) % 3;

				// Built like uvs but within targetBtnUV; Update swaps these in at the halfway
				// point.
				uvsTarget[ indexVert ] = new Vector2( Mathf.Max( targetBtnUV.xMin, currentTargetUVXMin - 0.5f * xTargetUVPerUnit ), Mathf.Max( targetBtnUV.yMin, currentTargetUVYMin - 0.5f * yTargetUVPerUnit ) );
				uvsTarget[ indexVert + 1 ] = new Vector2( Mathf.Min( targetBtnUV.xMax, currentTargetUVXMax + 0.5f * xTargetUVPerUnit ), Mathf.Max( targetBtnUV.yMin, currentTargetUVYMin - 0.5f * yTargetUVPerUnit ) );
				uvsTarget[ indexVert + 2 ] = new Vector2( Mathf.Max( targetBtnUV.xMin, currentTargetUVXMin - 0.5f * xTargetUVPerUnit ), Mathf.Min( targetBtnUV.yMax, currentTargetUVYMax + 0.5f * yTargetUVPerUnit ) );
				uvsTarget[ indexVert + 3 ] = new Vector2( Mathf.Min( targetBtnUV.xMax, currentTargetUVXMax + 0.5f * xTargetUVPerUnit ), Mathf.Min( targetBtnUV.yMax, currentTargetUVYMax + 0.5f * yTargetUVPerUnit ) );

				Vector3 topLeftTargetPos = vecZInCameraSpace + currentLeftTargetPos + currentTopTargetPos - 0.5f * xTargetPosPerUnit * leftEdge - 0.5f * yTargetPosPerUnit * topEdge;
				Vector3 botRightTargetPos = vecZInCameraSpace + currentRightTargetPos + currentBotTargetPos + 0.5f * xTargetPosPerUnit * rightEdge + 0.5f * yTargetPosPerUnit * botEdge;


				explosionUnits[ index ].targetTopLeftPos = topLeftTargetPos;
				explosionUnits[ index ].targetBotRightDeltaPos = botRightTargetPos - topLeftTargetPos;

				// Fraction of the overall travel at which this piece arrives: with 0.5 it reaches
				// its target when travelPercent reaches 0.5 and then stays there.
				explosionUnits[ index ].targetPercentTravelTime = UnityEngine.Random.Range( 0.3f, 0.9f );

				// The detour point is scattered around the target by up to the start-to-target
				// distance. Mode 0 uses the full x distance and half the y distance. Mode 1 moves
				// up to twice the width sideways, and in y only between a quarter and a half of
				// the distance, opposite to the y travel. Mode 2 uses the full distance on both
				// axes.
				Vector3 deltaPos = topLeftTargetPos - explosionUnits[ index ].startTopLeftPos;

				if ( explosionUnits[ index ].playAnimationMode == 0 )
				{
					explosionUnits[ index ].randTargetTopLeftPos = new Vector3( topLeftTargetPos.x + UnityEngine.Random.Range( -deltaPos.x, deltaPos.x ), topLeftTargetPos.y + UnityEngine.Random.Range( -deltaPos.y / 2.0f, deltaPos.y / 2.0f ), zInCameraSpace );
				}
				else if ( explosionUnits[ index ].playAnimationMode == 1 )
				{
					explosionUnits[ index ].randTargetTopLeftPos = new Vector3( topLeftTargetPos.x + UnityEngine.Random.Range( -width * 2.0f, width * 2.0f ), topLeftTargetPos.y + UnityEngine.Random.Range( -deltaPos.y / 2.0f, -deltaPos.y / 4.0f ), zInCameraSpace );
				}
				else
				{
					explosionUnits[ index ].randTargetTopLeftPos = new Vector3( topLeftTargetPos.x + UnityEngine.Random.Range( -deltaPos.x, deltaPos.x ), topLeftTargetPos.y + UnityEngine.Random.Range( -deltaPos.y, deltaPos.y ), zInCameraSpace );
				}

				// The next row starts where this one ended, in both position spaces and both UV
				// sets.
				currentBotPos = currentTopPos;
				currentBotTargetPos = currentTopTargetPos;
	
				currentUVYMax = currentUVYMin;
				currentTargetUVYMax = currentTargetUVYMin;
			}
			
			// Advance one column; this column's right edges become the next column's left edges.
			currentUVXMin = currentUVXMax;
			currentTargetUVXMin = currentTargetUVXMax;
			currentLeftPos = currentRightPos;
			currentLeftTargetPos = currentRightTargetPos;
		}
		
		// The mesh starts with the source UVs; Update replaces them with uvsTarget later.
		explosionMesh = new Mesh();
		explosionMesh.vertices = verts;
		explosionMesh.triangles = tris;
		explosionMesh.uv = uvs;
		explosionMesh.uv2 = uvs2;
		explosionMesh.RecalculateNormals();

		explosionGO = new GameObject("ExplodeAndReformControl");
		explosionGO.layer = layer;
		explosionGO.transform.position = position;
		explosionGO.AddComponent<MeshFilter>().mesh = explosionMesh;

		MeshRenderer myRenderer = explosionGO.AddComponent<MeshRenderer>();
		// The shader comes from renderMaterial and the texture from btnMaterial; the values below
		// start the effect fully opaque, with no colour weight and with the configured shine.
		myRenderer.material = renderMaterial;
		myRenderer.material.mainTexture = btnMaterial.mainTexture;
		myRenderer.material.SetColor( "_Color", particleColor );
		myRenderer.material.SetFloat( "_FinalAlpha", 1.0f );
		myRenderer.material.SetFloat( "_ColorWeight", 0.0f );
		myRenderer.material.SetFloat( "_ShineWeight", shineContribution );
	}

	public void Update( float deltaTime )
	{
		// Nothing to animate before Setup has built the mesh, or after Cleanup.
		if ( explosionMesh == null || explosionGO == null )
		{
			return;
		}

		timeSinceStart += deltaTime;
		
		Vector3 topLeftPos;
		Vector3 detourPos;

		// percentComplete is not clamped here; its eased form, travelPercent, drives all piece
		// motion and resizing.
		float percentComplete = timeSinceStart / lifeTime;

		float travelPercent = MeEasing.EaseInOut( percentComplete, MeEasingType.Quadratic );

		float colorPercent = 0.0f;

		// The swap runs only on the first frame past halfway; the flag, reset in Setup, stops it
		// from repeating.
		if ( percentComplete > 0.5f && isUsingSourceUvs )
		{
			isUsingSourceUvs = false;

			// The colour weight rises to 1 by the halfway point and falls back to 0 by the end,
			// hiding the texture swap; later frames take the same falloff in the else branch.
			colorPercent = MeEasing.EaseInOut( 1.0f - ( percentComplete - 0.5f ) * 2.0f, MeEasingType.Quadratic );

			explosionMesh.uv = uvsTarget;

			explosionGO.renderer.material.mainTexture = targetMaterial.mainTexture;
		}
		else
		{
			// Before halfway the argument climbs from 0 to 1 (0.25 gives 0.5); after halfway it
			// falls back (0.75 gives 0.5).
			colorPercent = MeEasing.EaseInOut( percentComplete > 0.5f ? 1.0f - ( percentComplete - 0.5f ) * 2.0f : percentComplete * 2.0f, MeEasingType.Quadratic );
		}

		explosionGO.renderer.material.SetFloat( "_ColorWeight", colorPercent );
		

		// The argument is 1 when the fade begins and 0 at lifeTime: with 0.85, a percentComplete
		// of 0.925 gives 0.5 before easing.
		if ( percentComplete > lifeTimePercentToBeginFading )
		{
			float percentFading =  1.0f - ( percentComplete - lifeTimePercentToBeginFading ) / ( 1.0f - lifeTimePercentToBeginFading );
			percentFading = MeEasing.EaseInOut( percentFading, MeEasingType.Quadratic );
			explosionGO.renderer.material.SetFloat( "_FinalAlpha", percentFading );
		}

		Vector3 botRightDeltaPos;
		
		int vertIndex = 0;
		float particlePercentTime = 0.0f;

		for ( int j = 0; j < numUnitsTotal; ++j )
		{
			vertIndex = explosionUnits[ j ].topLeftIndex;

			// Dividing by the piece's own travel time makes it arrive early: with 0.6,
			// travelPercent 0.3 gives 0.5, and anything from 0.6 up gives 1.
			particlePercentTime = Mathf.Clamp( travelPercent / explosionUnits[ j ].targetPercentTravelTime, 0.0f, 1.0f );

			// Size follows the shared travelPercent, so all pieces resize together even though
			// they arrive at different times.
			botRightDeltaPos = Vector3.Lerp( explosionUnits[ j ].startBotRightDeltaPos, explosionUnits[ j ].targetBotRightDeltaPos, travelPercent );

			// The three modes differ only in easing. The two lerps nested inside a third equal a
			// quadratic Bezier from start to target, whose control point lies midway between the
			// start and the detour point. Each piece therefore bows toward its detour and still
			// ends exactly on target when its eased time reaches 1.
			if ( explosionUnits[ j ].playAnimationMode == 0 )
			{
				particlePercentTime = MeEasing.EaseInOut( particlePercentTime, MeEasingType.Quadratic );

				detourPos = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].randTargetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].targetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( detourPos, topLeftPos, particlePercentTime );
			}
			else if ( explosionUnits[ j ].playAnimationMode == 1 )
			{
				particlePercentTime = MeEasing.EaseInOut( particlePercentTime, MeEasingType.Quintic );

				detourPos = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].randTargetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].targetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( detourPos, topLeftPos, particlePercentTime );
			}
			else
			{
				particlePercentTime = MeEasing.EaseInOut( particlePercentTime, MeEasingType.Quartic );

				detourPos = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].randTargetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].targetTopLeftPos, particlePercentTime );
				topLeftPos = Vector3.Lerp( detourPos, topLeftPos, particlePercentTime );
			}

			// Corners are rebuilt as top-left plus the delta, so vertex 1 takes only its x part
			// and vertex 2 only its y part.
			verts[ vertIndex ] = topLeftPos;
			verts[ vertIndex + 1 ] = topLeftPos + new Vector3( botRightDeltaPos.x, 0.0f, 0.0f );
			verts[ vertIndex + 2 ] = topLeftPos + new Vector3( 0.0f, botRightDeltaPos.y, 0.0f );
			verts[ vertIndex + 3 ] = topLeftPos + botRightDeltaPos;
		}

		// Assigning the array again is what sends the edited positions to the mesh.
		explosionMesh.vertices = verts;
	}
}

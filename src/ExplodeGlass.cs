/*
 * Shatters a sprite into a single mesh of four-cornered pieces whose corners come from a
 * caller-supplied grid, then throws each piece by its own random offset while fading it out.
 * Initialize creates the GameObject, mesh and a hidden renderer once. Each Setup then rebuilds the
 * vertex, UV and triangle data into that same mesh, fills explosionUnits with every piece's start
 * and end corners, and shows the renderer. DoUpdate, called every frame while isActive is set,
 * moves all corners toward their ends and hides the renderer once lifeTime has passed, keeping the
 * objects for the next Setup. After Cleanup destroys them, Initialize must run again before Setup.
 */
using UnityEngine;
using System;

public class ExplodeGlass : MonoBehaviour
{
	public bool isActive;
	
	public int numUnitsTotal = 1;
	public int numUnitsWide = 1;
	public int numUnitsHigh = 1;

	public float size = 1.0f;

	public GameObject	explosionGO;
	public Mesh			explosionMesh;

	public Vector3[]	verts;
	public Vector2[]	uvs;
	public Vector2[]	uvs2;
	public ExplodeGlassUnit[]	explosionUnits;

	public float	xUVPerUnit;
	public float	yUVPerUnit;
	public Vector3	xPosPerUnit;
	public Vector3	yPosPerUnit;
	/// <summary>
	/// Centre of the rectangle in the GameObject's local space; Setup places the top-left corner
	/// half the width to the left of it and half the height above it.
	/// </summary>
	public Vector3	posCenter;
	public Vector3	xTargetPosPerUnit;
	public Vector3	yTargetPosPerUnit;

	public int[]	tris;
	public int		widthInPixels,heightInPixels;

	public float	timeSinceStart;

	public bool isUsingSourceUvs = true;
	public bool shrinkAtEnd = true;

	public Rect btnUV;
	public Sprite theSprite, theSpriteHighlight;
	public Material btnMaterial;
	public Material renderMaterial;
	private MeshRenderer myRenderer;

	public Texture2D shapeTexture;
	public int layer;
	public Vector3 position;

	/// <summary>
	/// Local z given to every vertex.
	/// </summary>
	public float playfulzInCamera = 10.0f;
	public float texelsPerUnit = 10.0f;
	public float width = 10f;
	public float height = 10f;

	public float targetWidth;
	public float targetHeight;

	public Vector3 targetCenter;

	public float lifeTime = 1.0f;
	public float lifeTimePercentToBeginFading = .85f;

	public Color particleColor; 
	public float shineContribution = 1.0f;

	public void Cleanup ()
	{
		GameObject.Destroy( explosionMesh );
		explosionMesh = null;
		if ( explosionGO != null )
		{
			GameObject.Destroy( myRenderer.material );
			GameObject.Destroy( explosionGO );
		}
		
		explosionGO = null;
	}

	/// <summary>
	/// The objects are created once here and reused by every Setup; the renderer stays hidden until
	/// Setup has filled the mesh.
	/// </summary>
	public void Initialize()
	{
		explosionMesh = new Mesh();
		explosionGO = new GameObject("ExplodeGlassUnit");
		explosionGO.AddComponent<MeshFilter>().mesh = explosionMesh;
		myRenderer = explosionGO.AddComponent<MeshRenderer>();

		myRenderer.enabled = false;
	}

	/// <summary>
	/// shapeData is indexed [row, column] and needs inNumUnitsHigh + 1 rows and inNumUnitsWide + 1
	/// columns, since each piece reads the corners at j and j + 1 and at i and i + 1. Each entry is
	/// a fraction of the width across and of the height down from the top-left corner. Neighbouring
	/// pieces read the same entries, so they start out sharing edges.
	/// </summary>
	public void Setup( int inNumUnitsWide, int inNumUnitsHigh, Vector2[,] shapeData )
	{
		isUsingSourceUvs = true;

		numUnitsWide = inNumUnitsWide;
		numUnitsHigh = inNumUnitsHigh;

		numUnitsTotal = numUnitsHigh * numUnitsWide;

		timeSinceStart = 0.0f;
		
		explosionUnits = new ExplodeGlassUnit[ numUnitsTotal ];
		verts = new Vector3[ 4 * numUnitsTotal ];
		uvs = new Vector2[ 4 * numUnitsTotal ];
		uvs2 = new Vector2[ 4 * numUnitsTotal ];
		tris = new int[ 6 * numUnitsTotal ];

		int index = 0;
		int indexVert = 0;
		int indexTri = 0;

		float halfWidth = width / 2.0f;
		float halfHeight = height / 2.0f;
		// With -height in vecDimensions, larger y fractions move down: with width and height of
		// 10, a value of (0.5, 0.5) puts the corner 5 right of and 5 below origin, at the
		// rectangle's centre.
		Vector3 origin = -Vector3.right * halfWidth + Vector3.up * halfHeight + posCenter;
		Vector3 vecDimensions = new Vector3( width, -height, 0.0f );
		Vector3 vecPlayfulzInCamera = new Vector3( 0.0f, 0.0f, playfulzInCamera );
		Vector3 vecOriginInParentSpace = vecPlayfulzInCamera + origin;
		// UVs start from the top-left of btnUV and use the same fractions, so (0.5, 0.5) samples
		// the middle of btnUV.
		Vector2 uvOrigin = new Vector2( btnUV.xMin, btnUV.yMax );

		for ( int i = 0; i < numUnitsWide; ++i )
		{
			for ( int j = 0; j < numUnitsHigh; ++j )
			{
				// index counts up once per piece, so pieces are stored column by column at i *
				// numUnitsHigh + j.
				indexVert = index * 4;
				indexTri = index * 6;
				
				explosionUnits[ index ].topLeftIndex = indexVert;
				explosionUnits[ index ].index = index;

				Vector2 shapeValuesTL = shapeData[ j, i ];
				Vector2 shapeValuesTR = shapeData[ j, i + 1 ];
				Vector2 shapeValuesBL = shapeData[ j + 1, i ];
				Vector2 shapeValuesBR = shapeData[ j + 1, i + 1 ];
				
				Vector3 unitTopLeft = new Vector3( vecDimensions.x * shapeValuesTL.x, vecDimensions.y * shapeValuesTL.y, 0.0f );
				Vector3 unitTopRight = new Vector3( vecDimensions.x * shapeValuesTR.x, vecDimensions.y * shapeValuesTR.y, 0.0f );
				Vector3 unitBotLeft = new Vector3( vecDimensions.x * shapeValuesBL.x, vecDimensions.y * shapeValuesBL.y, 0.0f );
                Vector3 unitBotRight = new Vector3( vecDimensions.x * shapeValuesBR.x, vecDimensions.y * shapeValuesBR.y, 0.0f );

				verts[ indexVert ] = vecOriginInParentSpace + unitTopLeft;
				verts[ indexVert + 1 ] = vecOriginInParentSpace + unitTopRight;
				verts[ indexVert + 2 ] = vecOriginInParentSpace + unitBotLeft;
				verts[ indexVert + 3 ] = vecOriginInParentSpace + unitBotRight;

				explosionUnits[ index ].startTopLeftPos = verts[ indexVert ];
				explosionUnits[ index ].startTopRightPos = verts[ indexVert + 1 ];
				explosionUnits[ index ].startBotLeftPos = verts[ indexVert + 2 ];
				explosionUnits[ index ].startBotRightPos = verts[ indexVert + 3 ];

				uvs[ indexVert ] = new Vector2( uvOrigin.x + btnUV.width * shapeValuesTL.x, uvOrigin.y - btnUV.height * shapeValuesTL.y );
				uvs[ indexVert + 1 ] = new Vector2( uvOrigin.x + btnUV.width * shapeValuesTR.x, uvOrigin.y - btnUV.height * shapeValuesTR.y );
				uvs[ indexVert + 2 ] = new Vector2( uvOrigin.x + btnUV.width * shapeValuesBL.x, uvOrigin.y - btnUV.height * shapeValuesBL.y );
				uvs[ indexVert + 3 ] = new Vector2( uvOrigin.x + btnUV.width * shapeValuesBR.x, uvOrigin.y - btnUV.height * shapeValuesBR.y );

				// Every quad gets the same second UV set from 0 to 0.5, and the triangles 0-1-2
				// and 2-1-3.
				uvs2[ indexVert ] = new Vector2( 0.0f, 0.5f );
				uvs2[ indexVert + 1 ] = new Vector2( 0.5f, 0.5f );
				uvs2[ indexVert + 2 ] = new Vector2( 0.0f, 0.0f );
				uvs2[ indexVert + 3 ] = new Vector2( 0.5f, 0.0f );
				
				tris[ indexTri ] = indexVert;
				tris[ indexTri + 1 ] = indexVert + 1;
				tris[ indexTri + 2 ] = indexVert + 2;
				tris[ indexTri + 3 ] = indexVert + 2;
				tris[ indexTri + 4 ] = indexVert + 1;
				tris[ indexTri + 5 ] = indexVert + 3;
				
				// All four corners share one offset, so a piece keeps its shape and only slides:
				// up to twice the width sideways and two thirds of the height up or down.
				Vector3 offset = new Vector3( UnityEngine.Random.Range( -width * 2.0f, width * 2.0f ), UnityEngine.Random.Range( -height * 0.66f, height * 0.66f ), 0.0f );

				explosionUnits[ index ].targetTopLeftPos = explosionUnits[ index ].startTopLeftPos + offset;
				explosionUnits[ index ].targetTopRightPos = explosionUnits[ index ].startTopRightPos + offset;
				explosionUnits[ index ].targetBotLeftPos = explosionUnits[ index ].startBotLeftPos + offset;
                explosionUnits[ index ].targetBotRightPos = explosionUnits[ index ].startBotRightPos + offset;
				explosionUnits[ index ].targetPercentTravelTime = 1.0f;

				++index;
			}
		}


		explosionMesh.vertices = verts;
		explosionMesh.triangles = tris;
		explosionMesh.uv = uvs;
		explosionMesh.uv2 = uvs2;
		explosionMesh.RecalculateNormals();

		explosionGO.layer = layer;
		explosionGO.transform.position = position;

		myRenderer.enabled = true;

		// The previous explosion's own material copy goes before this one takes a new copy.
		GameObject.Destroy( myRenderer.material );
		myRenderer.material = renderMaterial;
		// mainTexture takes the plain sprite's texture and _MaskTex the highlight sprite's; the
		// values below start the effect opaque with no colour weight.
		myRenderer.material.mainTexture = theSprite.texture;
		myRenderer.material.SetTexture( "_MaskTex", theSpriteHighlight.texture );
		myRenderer.material.SetColor( "_Color", particleColor );
		myRenderer.material.SetFloat( "_FinalAlpha", 1.0f );
		myRenderer.material.SetFloat( "_ColorWeight", 0.0f );
		myRenderer.material.SetFloat( "_ShineWeight", shineContribution );
	}

	public void DoUpdate( float deltaTime )
	{
		if ( !isActive || explosionMesh == null || explosionGO == null )
		{
			return;
		}

		timeSinceStart += deltaTime;

		float percentComplete = timeSinceStart / lifeTime;

		// Vector3.Lerp below clamps its factor to the range 0 to 1, so pieces never move past
		// their targets.
		float travelPercent = MeEasing.EaseOut( percentComplete, MeEasingType.Quadratic );
		
		// _ColorWeight is held at 0 on every frame.
		explosionGO.renderer.material.SetFloat( "_ColorWeight", 0.0f );
		
		if ( percentComplete > lifeTimePercentToBeginFading )
		{
			// The argument is 1 when the fade begins and 0 at lifeTime: with the default 0.85, a
			// percentComplete of 0.925 gives 0.5 before easing.
			float percentFading =  1.0f - ( percentComplete - lifeTimePercentToBeginFading ) / ( 1.0f - lifeTimePercentToBeginFading );
			percentFading = MeEasing.EaseIn( percentFading, MeEasingType.Quadratic );
			explosionGO.renderer.material.SetFloat( "_FinalAlpha", percentFading );
		}
		
		int vertIndex = 0;

		for ( int j = 0; j < numUnitsTotal; ++j )
		{
			vertIndex = explosionUnits[ j ].topLeftIndex;

			verts[ vertIndex ] = Vector3.Lerp( explosionUnits[ j ].startTopLeftPos, explosionUnits[ j ].targetTopLeftPos, travelPercent );
			verts[ vertIndex + 1 ] = Vector3.Lerp( explosionUnits[ j ].startTopRightPos, explosionUnits[ j ].targetTopRightPos, travelPercent );
			verts[ vertIndex + 2 ] = Vector3.Lerp( explosionUnits[ j ].startBotLeftPos, explosionUnits[ j ].targetBotLeftPos, travelPercent );
			verts[ vertIndex + 3 ] = Vector3.Lerp( explosionUnits[ j ].startBotRightPos, explosionUnits[ j ].targetBotRightPos, travelPercent );
		}

		explosionMesh.vertices = verts;

		// Finishing only hides the renderer and keeps the mesh and object for the next Setup; the
		// final positions have already been written above.
		if ( timeSinceStart >= lifeTime )
		{
			isActive = false;
			myRenderer.enabled = false;

		}
	}
}

/*
 * Drives four explosion effects directly, with no Play, after Engine.Reset. Each test sets up an
 * effect, copies its starting vertices, then steps Update or DoUpdate in equal slices that add up
 * to the effect's full time. It then checks that every piece left its start and ends on its
 * target. Vertices come four per piece, top-left first, which the helpers rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ExplosionTests
{
	/// <summary>
	/// Applied to each axis separately, not to the distance between points.
	/// </summary>
	const float Tolerance = 1e-3f;

	static Material TexturedMaterial()
	{
		return new Material(Shader.Find("x")) { mainTexture = new Texture2D(64, 64) };
	}

	// The stand-in Material has no GetFloat; read the value the effect set.
	static float MaterialFloat(GameObject go, string name)
	{
		// Reading .material may first give the renderer its own copy, but that copy carries the
		// same floats, so the value read is unchanged.
		var floats = (Dictionary<string, float>)typeof(Material).GetField("floats", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(go.renderer.material);
		return floats[name];
	}

	static bool Near(Vector3 a, Vector3 b)
	{
		return Math.Abs(a.x - b.x) < Tolerance && Math.Abs(a.y - b.y) < Tolerance && Math.Abs(a.z - b.z) < Tolerance;
	}

	static void AssertNear(Vector3 expected, Vector3 actual)
	{
		Assert.True(Near(expected, actual), "expected (" + expected.x + ", " + expected.y + ", " + expected.z + ") but was (" + actual.x + ", " + actual.y + ", " + actual.z + ")");
	}

	// The four corners of piece `piece`: top left, then +x, +y and the diagonal.
	static void AssertQuad(Vector3[] verts, int piece, Vector3 topLeft, Vector3 delta)
	{
		AssertNear(topLeft, verts[piece * 4]);
		AssertNear(topLeft + new Vector3(delta.x, 0f, 0f), verts[piece * 4 + 1]);
		AssertNear(topLeft + new Vector3(0f, delta.y, 0f), verts[piece * 4 + 2]);
		AssertNear(topLeft + delta, verts[piece * 4 + 3]);
	}

	/// <summary>
	/// Builds the axis-aligned box around all vertices and compares its two corners to the expected
	/// ones.
	/// </summary>
	static void AssertBounds(Vector3[] verts, Vector3 min, Vector3 max)
	{
		Vector3 lo = verts[0], hi = verts[0];
		foreach (Vector3 v in verts)
		{
			lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
			hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
		}
		AssertNear(min, lo);
		AssertNear(max, hi);
	}

	[Fact]
	public void ExplodeAndReformPiecesLeaveTheButtonAndTileTheTargetRect()
	{
		Engine.Reset();
		var fx = new ExplodeAndReformControl
		{
			width = 40f, height = 20f,
			targetWidth = 80f, targetHeight = 40f, targetCenter = new Vector3(100f, 50f, 0f),
			btnUV = new Rect(0f, 0f, 0.5f, 0.5f), targetBtnUV = new Rect(0.5f, 0.5f, 0.5f, 0.5f),
			btnMaterial = TexturedMaterial(), targetMaterial = TexturedMaterial(),
			renderMaterial = new Material(Shader.Find("x")),
		};
		fx.Setup();
		Vector3[] start = (Vector3[])fx.verts.Clone();

		for (int i = 0; i < 60; i++)
			fx.Update(fx.lifeTime / 60f);

		for (int p = 0; p < fx.numUnitsTotal; p++)
		{
			Assert.False(Near(start[p * 4], fx.verts[p * 4]));
			AssertQuad(fx.verts, p, fx.explosionUnits[p].targetTopLeftPos, fx.explosionUnits[p].targetBotRightDeltaPos);
		}
		// The target centre (100, 50) with size 80 × 40 spans x 60..140 and y 30..70; every piece
		// must end flat at z = −9.5.
		AssertBounds(fx.verts, new Vector3(60f, 30f, -9.5f), new Vector3(140f, 70f, -9.5f));
	}

	[Fact]
	public void ExplodeParticleGraphicPiecesLeaveTheSpriteAndTileTheTargetRect()
	{
		Engine.Reset();
		var fx = new ExplodeParticleGraphic
		{
			width = 60f, height = 40f,
			targetWidth = 30f, targetHeight = 20f, targetCenter = new Vector3(-50f, 80f, 0f),
			btnUV = new Rect(0f, 0f, 1f, 1f), targetBtnUV = new Rect(0f, 0f, 1f, 1f),
			btnMaterial = TexturedMaterial(), targetMaterial = TexturedMaterial(),
			renderMaterial = new Material(Shader.Find("x")),
		};
		fx.Setup();
		Vector3[] start = (Vector3[])fx.verts.Clone();

		for (int i = 0; i < 60; i++)
			fx.Update(fx.lifeTime / 60f);

		for (int p = 0; p < fx.numUnitsTotal; p++)
		{
			Assert.False(Near(start[p * 4], fx.verts[p * 4]));
			AssertQuad(fx.verts, p, fx.explosionUnits[p].targetTopLeftPos, fx.explosionUnits[p].targetBotRightDeltaPos);
		}
		// A centre of (−50, 80) with size 30 × 20 gives x −65..−35 and y 70..90.
		AssertBounds(fx.verts, new Vector3(-65f, 70f, -9.5f), new Vector3(-35f, 90f, -9.5f));
		// The colour flash that hides the texture swap has faded out again by the end.
		Assert.Equal(0f, MaterialFloat(fx.explosionGO, "_ColorWeight"), 3);
	}

	[Fact]
	public void ExplodeToFullScreenTilesSpreadFromTheCentreToCoverTheScreen()
	{
		Engine.Reset();
		var fx = new GameObject("FullScreen").AddComponent<ExplodeToFullScreen>();
		fx.timeToFinish = 0.5f;
		fx.numUnitsWide = 4;
		fx.numUnitsHigh = 6;
		fx.renderMaterial = new Material(Shader.Find("x"));
		fx.ComputeCenterValues();
		fx.Setup();
		Vector3[] start = (Vector3[])fx.verts.Clone();

		for (int i = 0; i < 30; i++)
			fx.DoUpdate(fx.timeToFinish / 30f);

		// Each full-screen tile is a square with side pixelsPerUnit × overScaleAmt.
		float tile = fx.pixelsPerUnit * fx.overScaleAmt;
		for (int p = 0; p < fx.numUnitsTotal; p++)
		{
			Assert.False(Near(start[p * 4], fx.verts[p * 4]));
			AssertQuad(fx.verts, p, fx.explosionUnits[p].targetTopLeftPos, new Vector3(tile, tile, 0f));
		}
		// At the start every vertex lies within one eighteenth of the screen size of the centre,
		// so the tiles begin bunched together.
		foreach (Vector3 v in start)
			Assert.True(Math.Abs(v.x) <= Screen.width / 18f && Math.Abs(v.y) <= Screen.height / 18f);
		Vector3 lo = fx.verts[0], hi = fx.verts[0];
		foreach (Vector3 v in fx.verts)
		{
			lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), 0f);
			hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), 0f);
		}
		// Together the tiles must reach past all four screen edges.
		Assert.True(lo.x <= -Screen.width / 2f && hi.x >= Screen.width / 2f);
		Assert.True(lo.y <= -Screen.height / 2f && hi.y >= Screen.height / 2f);
		// The first column starts on the left edge of the grid, which is 15% wider than the screen.
		AssertNear(new Vector3(-Screen.width * 0.575f, Screen.height * 0.575f - fx.pixelsPerUnit, 0f), fx.explosionUnits[0].targetTopLeftPos);
	}

	[Fact]
	public void ExplosiveUIPiecesFlyOntoThePointsOfTheParticleFile()
	{
		Engine.Reset();
		// A Guid makes the folder name unique, so separate runs do not share files; the finally
		// block removes the folder.
		string dir = Path.Combine(Path.GetTempPath(), "explosive_ui_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "Resources"));
		try
		{
			Application.dataPath = dir;
			// (x, y) byte pairs; 0..255 spans the larger side (40) centred on 0.
			File.WriteAllBytes(Path.Combine(dir, "Resources", "pParticle_heart.bytes"), new byte[] { 0, 0, 255, 255, 51, 204 });
			// Traced through the mapping value / 255 × 40 − 20: (0, 0) gives (−20, −20), (255,
			// 255) gives (20, 20), and (51, 204) gives (−12, 12).
			Vector3[] points = { new Vector3(-20f, -20f, 0f), new Vector3(20f, 20f, 0f), new Vector3(-12f, 12f, 0f) };
			var fx = new ExplosiveUIControl
			{
				width = 40f, height = 20f, dataFileName = "heart",
				btnUV = new Rect(0f, 0f, 1f, 1f), btnMaterial = TexturedMaterial(),
				renderMaterial = new Material(Shader.Find("x")),
			};
			fx.Setup();
			Vector3[] start = (Vector3[])fx.verts.Clone();
			// With no time passed, Update keeps the quads where Setup laid them out.
			fx.Update(0f);
			for (int v = 0; v < start.Length; v++)
				AssertNear(start[v], fx.verts[v]);

			for (int i = 0; i < 60; i++)
				fx.Update(fx.lifeTime / 60f);

			// Eight pieces but only three points, so several pieces must land on the same point.
			Assert.Equal(8, fx.numUnitsTotal);
			for (int p = 0; p < fx.numUnitsTotal; p++)
			{
				Vector3 end = fx.verts[p * 4];
				Assert.Contains(points, pt => Near(pt, end));
				Assert.DoesNotContain(points, pt => Near(pt, start[p * 4]));
				// A zero delta means all four corners of each piece collapse onto its end point.
				AssertQuad(fx.verts, p, end, Vector3.zero);
			}
		}
		finally
		{
			Directory.Delete(dir, true);
		}
	}
}

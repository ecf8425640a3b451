// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Input: no touches; a mouse press or a key is simulated by the start program for exactly one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
	}

	public enum TouchPhase
	{
		Began = 0,
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
	}

	public struct Touch
	{
		public TouchPhase phase { get; }
		public Vector2 position { get; }
	}

	public static class Input
	{
		static bool mouseDownNext, mouseDown;
		static Vector3 mouseNext, mouse;
		static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index)
		{
			throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
		}

		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

		public static Vector3 mousePosition { get { return mouse; } }

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }

		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }

		// Stand-in extra: GetMouseButtonDown(0) is true, and mousePosition is screenPos, during the next frame.
		public static void SimulateMouseDown(Vector3 screenPos)
		{
			mouseDownNext = true;
			mouseNext = screenPos;
		}

		// Stand-in extra: GetKey(key) is true during the next frame.
		public static void SimulateKey(KeyCode key)
		{
			keysNext.Add(key);
		}

		internal static void BeginFrame()
		{
			if (mouseDownNext)
			{
				mouseDown = true;
				mouse = mouseNext;
				mouseDownNext = false;
			}
			keys.UnionWith(keysNext);
			keysNext.Clear();
		}

		internal static void EndFrame()
		{
			mouseDown = false;
			keys.Clear();
		}

		internal static void Reset()
		{
			mouseDownNext = mouseDown = false;
			mouseNext = mouse = Vector3.zero;
			keysNext.Clear();
			keys.Clear();
		}
	}
}

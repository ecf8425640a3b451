// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Engine: the stand-in's own frame loop (not a Unity class), used by the start program and the tests.
// Each frame: Start for behaviours not yet started, FixedUpdate for each elapsed 0.02 s step (then the
// physics step), Update, OnGUI, then coroutines resume; one-frame input is cleared at the end.
// Behaviours are visited in the order their components were created.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();

		static long frameCount;
		// Simulated time in 1/300 s ticks: a frame is 5 ticks, a fixed step 6.
		static int fixedTicks;
		internal static bool inFixedStep;

		internal static double Now { get { return frameCount / 60.0; } }

		// The live GameObjects in the scene, in creation order.
		public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

		// Destroys every object and clears the engine's statics, for a fresh scene.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			frameCount = 0;
			fixedTicks = 0;
			inFixedStep = false;
			Input.Reset();
			PlayerPrefs.Reset();
			Random.seed = 0;
			Screen.Reset();
			Application.Reset();
			AudioSource.playLog.Clear();
			Shader.found.Clear();
		}

		public static void Frame()
		{
			frameCount++;
			Input.BeginFrame();

			MonoBehaviour[] list = Behaviours();
			foreach (MonoBehaviour mb in list)
				if (!mb.started && CanRun(mb))
				{
					mb.started = true;
					Send(mb, Message.Start);
				}

			fixedTicks += 5;
			while (fixedTicks >= 6)
			{
				fixedTicks -= 6;
				inFixedStep = true;
				foreach (MonoBehaviour mb in list)
					if (mb.started && CanRun(mb))
						Send(mb, Message.FixedUpdate);
				Physics2D.Step(Time.fixedDeltaTime);
				inFixedStep = false;
			}

			foreach (MonoBehaviour mb in list)
				if (mb.started && CanRun(mb))
					Send(mb, Message.Update);

			foreach (MonoBehaviour mb in list)
				if (mb.started && CanRun(mb))
					Send(mb, Message.OnGUI);

			ResumeCoroutines();
			Input.EndFrame();
		}

		// round(seconds * 60) frames.
		public static void Run(float seconds)
		{
			long frames = (long)Math.Round(seconds * 60.0);
			for (long i = 0; i < frames; i++)
				Frame();
		}

		// Sends OnApplicationPause(paused) to every active, enabled behaviour.
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (CanRun(mb))
					Send(mb, Message.OnApplicationPause, paused);
		}

		static MonoBehaviour[] Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (Component c in components)
				if (c is MonoBehaviour mb)
					list.Add(mb);
			return list.ToArray();
		}

		static bool CanRun(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		// ---- messages, found by reflection: the most-derived declaration, public or private ----

		internal enum Message { Awake, Start, Update, FixedUpdate, OnGUI, OnApplicationPause }

		static readonly string[] messageNames = { "Awake", "Start", "Update", "FixedUpdate", "OnGUI", "OnApplicationPause" };
		static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

		static MethodInfo[] MessagesOf(Type type)
		{
			if (messageCache.TryGetValue(type, out MethodInfo[] methods))
				return methods;
			methods = new MethodInfo[messageNames.Length];
			for (int i = 0; i < messageNames.Length; i++)
			{
				Type[] parameters = i == (int)Message.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(messageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
					if (m != null)
					{
						methods[i] = m;
						break;
					}
				}
			}
			messageCache[type] = methods;
			return methods;
		}

		// Exceptions from the script are not wrapped, so they surface as they are.
		internal static void Send(MonoBehaviour mb, Message message, object argument = null)
		{
			MethodInfo m = MessagesOf(mb.GetType())[(int)message];
			if (m == null)
				return;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { argument };
			m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			Step(co);
			if (!co.done)
				coroutines.Add(co);
			return co;
		}

		// Runs to the next yield. A yielded IEnumerator runs nested; its parent goes on when it ends.
		static void Step(Coroutine co)
		{
			co.lastStepFrame = frameCount;
			co.waitingFor = null;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				if (!top.MoveNext())
				{
					co.stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waitingFor = top.Current;
				return;
			}
			co.done = true;
		}

		// null: next frame. WWW: blocks until the request is done, then resumes. Coroutine: when it ends.
		// Coroutines of destroyed or inactive behaviours stop.
		static void ResumeCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.lastStepFrame == frameCount)
					continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				if (co.waitingFor is Coroutine inner && !inner.done)
					continue;
				if (co.waitingFor is WWW www)
					www.Wait();
				Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}
}

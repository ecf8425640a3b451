// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Component, Behaviour, MonoBehaviour (coroutines), ScriptableObject, Transform, RectTransform and the
// component types the scripts only name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObject_;

		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_.transform; } }

		public string tag
		{
			get { return gameObject_.tag; }
			set { gameObject_.tag = value; }
		}

		internal override string GetName() { return gameObject_ != null ? gameObject_.name : base.GetName(); }

		internal override void SetName(string value)
		{
			if (gameObject_ != null)
				gameObject_.name = value;
			else
				base.SetName(value);
		}

		public T GetComponent<T>() where T : Component { return gameObject_.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return gameObject_.GetComponents<T>(); }

		// Unity 4 shortcuts.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }

		internal override void OnDestroyObject()
		{
			base.OnDestroyObject();
			if (gameObject_ != null)
			{
				gameObject_.components.RemoveAll(c => ReferenceEquals(c, this));
				Engine.components.RemoveAll(c => ReferenceEquals(c, this));
			}
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;

		// Runs the routine to its first yield now; the frame loop resumes it afterwards.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		internal void DoAwake()
		{
			awoken = true;
			Engine.Send(this, Engine.Message.Awake);
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal bool done;
		internal long lastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return Activator.CreateInstance<T>();
		}
	}

	// Positions ignore rotation: world position = parent position + parent lossy scale * local position.
	public class Transform : Component
	{
		Vector3 m_LocalPosition;
		Vector3 m_LocalScale = Vector3.one;
		Quaternion m_LocalRotation = Quaternion.identity;
		[NonSerialized] internal Transform parent_;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		// Stored only; rotation does not move anything here.
		public Quaternion rotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 lossyScale
		{
			get { return parent_ == null ? m_LocalScale : Vector3.Mul(parent_.lossyScale, m_LocalScale); }
		}

		public Vector3 position
		{
			get { return parent_ == null ? m_LocalPosition : parent_.position + Vector3.Mul(parent_.lossyScale, m_LocalPosition); }
			set
			{
				if (parent_ == null)
				{
					m_LocalPosition = value;
					return;
				}
				Vector3 offset = value - parent_.position;
				Vector3 s = parent_.lossyScale;
				m_LocalPosition = new Vector3(Div(offset.x, s.x, m_LocalPosition.x), Div(offset.y, s.y, m_LocalPosition.y), Div(offset.z, s.z, m_LocalPosition.z));
			}
		}

		// A zero parent scale cannot be undone; the local value is then left as it was.
		static float Div(float a, float b, float keep)
		{
			return b == 0f ? keep : a / b;
		}

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value); }
		}

		// Keeps the world position and scale, like Unity's SetParent(parent) (worldPositionStays true).
		public void SetParent(Transform parent)
		{
			Vector3 worldPosition = position;
			Vector3 worldScale = lossyScale;
			AttachTo(parent);
			Vector3 s = parent == null ? Vector3.one : parent.lossyScale;
			m_LocalScale = new Vector3(Div(worldScale.x, s.x, m_LocalScale.x), Div(worldScale.y, s.y, m_LocalScale.y), Div(worldScale.z, s.z, m_LocalScale.z));
			position = worldPosition;
			gameObject.AwakeTree();
		}

		internal void AttachTo(Transform parent)
		{
			if (parent_ != null)
				parent_.children.RemoveAll(t => ReferenceEquals(t, this));
			parent_ = parent;
			if (parent != null)
				parent.children.Add(this);
		}
	}

	// anchoredPosition is the local position's x and y; sizeDelta is stored.
	public class RectTransform : Transform
	{
		Vector2 m_SizeDelta;

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}
	}

	// Named by the scripts only.
	public class Skybox : Behaviour { }
	public class Canvas : Behaviour { }
	public class Animator : Behaviour { }
	public class GUIText : Behaviour { }
}

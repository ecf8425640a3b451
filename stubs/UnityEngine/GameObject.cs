// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// GameObject: components, active state, tag/layer, the hierarchy walk for Awake and Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds a scene object's components, active flag, tag and layer, registers it and its
	/// components with the engine, and walks the transform children for Awake, destroy and search.
	/// </summary>
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] Transform transform_;
		[NonSerialized] internal bool activeSelf_ = true;
		[NonSerialized] string tag_ = "Untagged";
		[NonSerialized] int layer_;

		// Unity's constructor; typeof(RectTransform) in the list makes the transform a RectTransform.
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool rectTransform)
		{
			this.name = name;
			Engine.objects.Add(this);
			Attach(rectTransform ? new RectTransform() : new Transform());
		}

		public Transform transform { get { return transform_; } }

		public string tag
		{
			get { return tag_; }
			// Any string is accepted here, unlike Unity, which throws when the tag is not defined
			// in the project.
			set { tag_ = value; }
		}

		public int layer
		{
			get { return layer_; }
			set { layer_ = value; }
		}

		public bool activeSelf { get { return activeSelf_; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelf_)
					return false;
				Transform p = transform_.parent_;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			// Only Awake runs here; this stub sends no OnEnable or OnDisable, unlike Unity.
			activeSelf_ = value;
			if (value)
				AwakeTree();
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			var found = new List<T>();
			foreach (Component c in components)
				if (c is T t)
					found.Add(t);
			return found.ToArray();
		}

		// Like Unity's default (includeInactive false): objects inactive in the hierarchy are skipped.
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			var found = new List<T>();
			CollectInChildren(this, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, List<T> found) where T : Component
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go.components)
				if (c is T t)
					found.Add(t);
			foreach (Transform child in go.transform_.children)
				CollectInChildren(child.gameObject, found);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(transform_ is RectTransform))
					ReplaceTransform(new RectTransform());
				return transform_;
			}
			var c = (Component)Activator.CreateInstance(componentType);
			Attach(c);
			if (c is MonoBehaviour mb && activeInHierarchy)
				mb.DoAwake();
			return c;
		}

		internal void Attach(Component c)
		{
			c.gameObject_ = this;
			components.Add(c);
			Engine.components.Add(c);
			if (c is Transform t && transform_ == null)
				transform_ = t;
		}

		// Unity turns the Transform into a RectTransform when one is added.
		void ReplaceTransform(RectTransform rt)
		{
			Transform old = transform_;
			rt.gameObject_ = this;
			rt.localPosition = old.localPosition;
			rt.localScale = old.localScale;
			rt.localRotation = old.localRotation;
			rt.parent_ = old.parent_;
			if (old.parent_ != null)
				old.parent_.children[old.parent_.children.IndexOf(old)] = rt;
			rt.children.AddRange(old.children);
			foreach (Transform child in rt.children)
				child.parent_ = rt;
			components[components.IndexOf(old)] = rt;
			Engine.components[Engine.components.IndexOf(old)] = rt;
			transform_ = rt;
			old.destroyed = true;
		}

		// Awake for every behaviour not yet awake in this object and its children, if active.
		internal void AwakeTree()
		{
			if (!activeInHierarchy)
				return;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
					mb.DoAwake();
			foreach (Transform child in transform_.children.ToArray())
				child.gameObject.AwakeTree();
		}

		internal override void OnDestroyObject()
		{
			base.OnDestroyObject();
			foreach (Transform child in transform_.children.ToArray())
				child.gameObject.OnDestroyObject();
			foreach (Component c in components)
				c.destroyed = true;
			transform_.AttachTo(null);
			Engine.objects.RemoveAll(o => ReferenceEquals(o, this));
			Engine.components.RemoveAll(c => c.destroyed);
		}

		// Active objects only, like Unity.
		public static GameObject Find(string name)
		{
			// A slash-separated path is compared as one whole name here, not walked through the
			// hierarchy as Unity does.
			foreach (GameObject go in Engine.objects)
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws.
			foreach (GameObject go in Engine.objects)
				if (go.tag_ == tag && go.activeInHierarchy)
					return go;
			return null;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Object: the base of every engine object (name, Destroy, Instantiate, the "destroyed means null" rule),
// the inspector attributes, and the field copier that Instantiate uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Base engine object carrying name, hide flags and instance id, with Unity's rule that a
	/// destroyed object equals null, plus Destroy and an Instantiate that copies a GameObject tree
	/// and its serialized fields by reflection.
	/// </summary>
	public enum HideFlags
	{
		None = 0,
		HideAndDontSave = 61,
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class MultilineAttribute : Attribute
	{
		public MultilineAttribute() { }
		public MultilineAttribute(int lines) { }
	}

	public class Object
	{
		static int nextId = 1;

		[NonSerialized] internal int instanceId = nextId++;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName = "";
		[NonSerialized] HideFlags flags;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }

		public HideFlags hideFlags
		{
			get { return flags; }
			set { flags = value; }
		}

		// Immediate: the object (a GameObject with its components and children) leaves the scene now.
		public static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
				return;
			// No OnDestroy or OnDisable message reaches scripts here, unlike Unity.
			obj.OnDestroyObject();
		}

		internal virtual void OnDestroyObject()
		{
			destroyed = true;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, position, rotation);
		}

		static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return IsAlive(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aAlive = IsAlive(a), bAlive = IsAlive(b);
			if (!aAlive || !bAlive)
				return aAlive == bAlive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		// Like Unity: equal to the same object, and a destroyed object equals null.
		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}
	}

	// Copies a GameObject hierarchy the way Instantiate does.
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// Only GameObjects and Components are handled: a ScriptableObject throws
			// InvalidCastException at this cast, while Unity can instantiate any Object.
			GameObject sourceRoot = original is Component c ? c.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();

			GameObject cloneRoot = CloneTree(sourceRoot, null, map, pairs);
			foreach (var pair in pairs)
				CopyFields(pair.Key, pair.Value, map);

			cloneRoot.name = sourceRoot.name + "(Clone)";
			cloneRoot.transform.localPosition = position;
			cloneRoot.transform.localRotation = rotation;

			cloneRoot.AwakeTree();
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var clone = new GameObject(source.name, source.transform is RectTransform);
			clone.activeSelf_ = source.activeSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			map[source.transform] = clone.transform;
			pairs.Add(new KeyValuePair<Component, Component>(source.transform, clone.transform));
			if (parent != null)
				clone.transform.AttachTo(parent);

			foreach (Component comp in source.components)
			{
				if (comp is Transform)
					continue;
				var copy = (Component)Activator.CreateInstance(comp.GetType());
				clone.Attach(copy);
				map[comp] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(comp, copy));
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, clone.transform, map, pairs);
			return clone;
		}

		static bool IsEngineType(Type t)
		{
			return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
		}

		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Engine types: every field not marked [NonSerialized]. Script types: the fields Unity serializes.
		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					if (NotSerialized(f) || f.IsLiteral)
						continue;
					if (engine)
						f.SetValue(target, CopyValue(f.GetValue(source), map, false));
					else if (IsSerializedField(f))
						f.SetValue(target, CopyValue(f.GetValue(source), map, true));
				}
			}
		}

		static bool NotSerialized(FieldInfo f)
		{
			return f.IsDefined(typeof(NonSerializedAttribute), false);
		}

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsInitOnly)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
				return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			// Nested containers such as jagged arrays or lists of lists count as serializable
			// here, though Unity does not serialize them.
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType && IsEngineType(t))
				return true;
			return IsUserSerializable(t);
		}

		static bool IsUserSerializable(Type t)
		{
			if (t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
				return false;
			if (IsEngineType(t))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// Object references into the copied hierarchy point at the copy; arrays, lists and
		// [Serializable] class values are copied, not shared.
		static object CopyValue(object value, Dictionary<Object, Object> map, bool script)
		{
			// A null [Serializable] class field stays null in the copy, whereas Unity's serializer
			// fills it with a new default instance.
			if (value == null)
				return null;
			if (value is Object obj)
				return map.TryGetValue(obj, out Object counterpart) ? counterpart : obj;
			Type t = value.GetType();
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				var src = (Array)value;
				var dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					dst.SetValue(CopyValue(src.GetValue(i), map, script), i);
				return dst;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)value;
				var dst = (IList)Activator.CreateInstance(t);
				foreach (object item in src)
					dst.Add(CopyValue(item, map, script));
				return dst;
			}
			if (script && IsUserSerializable(t))
			{
				object copy = t.IsValueType || t.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
					? RuntimeHelpers.GetUninitializedObject(t)
					: Activator.CreateInstance(t, true);
				for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(InstanceFields))
						if (!NotSerialized(f) && !f.IsLiteral && IsSerializedField(f))
							f.SetValue(copy, CopyValue(f.GetValue(value), map, true));
				return copy;
			}
			return value;
		}
	}
}

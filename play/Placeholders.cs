// The scene loader's part of the host: builds objects, sets serialized fields by reflection (private ones too)
// and gives every serialized reference a builder leaves unset a blank placeholder of its type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Placeholders
{
	/// <summary>
	/// Flags for one class level at a time: instance fields of any visibility declared on that
	/// exact type. FindField and SerializedRefs therefore walk BaseType themselves to reach fields
	/// that a base class declares privately.
	/// </summary>
	const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	/// <summary>
	/// The assembly holding UnityEngine's own types. Fill does not fill components from it, and
	/// SerializedRefs does not descend into types from it.
	/// </summary>
	static readonly Assembly engine = typeof(GameObject).Assembly;
	/// <summary>
	/// These sets compare by reference identity rather than by UnityEngine.Object's Equals. filled
	/// holds the components Fill has already handled, so a component reached again, in this call or
	/// a later one, is skipped.
	/// </summary>
	static readonly HashSet<object> filled = new HashSet<object>(ReferenceEqualityComparer.Instance);
	/// <summary>
	/// For each component, the names of the fields set through Set. Fill leaves those fields as
	/// they are, even when they were set to null.
	/// </summary>
	static readonly Dictionary<object, HashSet<string>> setFields = new Dictionary<object, HashSet<string>>(ReferenceEqualityComparer.Instance);
	/// <summary>
	/// Roots made by Prefab. IsPrefab checks an object's root against this set.
	/// </summary>
	static readonly HashSet<object> prefabs = new HashSet<object>(ReferenceEqualityComparer.Instance);
	// Game-script placeholders: their own references to game scripts stay unset, so blanks do not nest.
	static readonly HashSet<object> blanks = new HashSet<object>(ReferenceEqualityComparer.Instance);

	public static void Reset()
	{
		// refCache is not cleared here, since its contents depend only on types.
		filled.Clear(); setFields.Clear(); prefabs.Clear(); blanks.Clear();
	}

	// ---------- building ----------

	/// <summary>A scene object (parented at once), with the given components.</summary>
	public static GameObject Obj(string name, Transform parent = null, params Type[] components)
	{
		GameObject g;
		// A parent whose root is a registered prefab sends the child through Host.NewPrefab with
		// that parent. Every other object becomes a plain new GameObject.
		if (parent != null && IsPrefab(parent.gameObject)) g = Host.NewPrefab(name, parent);
		else
		{
			g = new GameObject(name);
			// With worldPositionStays false, the new object's local position stays at zero under
			// the parent.
			if (parent != null) g.transform.SetParent(parent, false);
		}
		// Children take the parent's layer at creation. A caller that needs another layer sets it
		// afterwards.
		if (parent != null) g.layer = parent.gameObject.layer;
		foreach (var t in components) g.AddComponent(t);
		return g;
	}

	/// <summary>A prefab asset root: no lifecycle until instantiated.</summary>
	public static GameObject Prefab(string name, params Type[] components)
	{
		var g = Host.NewPrefab(name);
		// Registering the root here is what makes IsPrefab, and so Obj, treat everything later
		// parented under it as part of the prefab.
		prefabs.Add(g);
		foreach (var t in components) g.AddComponent(t);
		return g;
	}

	/// <summary>
	/// The root is tested, so an object at any depth below a registered prefab counts.
	/// </summary>
	public static bool IsPrefab(GameObject g) { return prefabs.Contains(g.transform.root.gameObject); }

	/// <summary>Sets a serialized field (private ones and base classes' too), as the scene file would.</summary>
	public static T Set<T>(this T c, string field, object value) where T : Component
	{
		var f = FindField(c.GetType(), field);
		if (f == null) throw new ArgumentException(c.GetType().Name + " has no field '" + field + "'");
		// Convert adapts the value to the field's type first. For example, an int passed to a
		// LayerMask field becomes a LayerMask, and a GameObject passed for a component field
		// becomes its component of that type.
		f.SetValue(c, Convert(value, f.FieldType));
		// The name is recorded even when the value is null. Set(field, null) is therefore how a
		// builder keeps Fill from putting a placeholder there.
		if (!setFields.TryGetValue(c, out var s)) setFields[c] = s = new HashSet<string>();
		s.Add(f.Name);
		return c;
	}

	/// <summary>
	/// Gives null when no such field exists, where Set throws.
	/// </summary>
	public static object Get(Component c, string field) { return FindField(c.GetType(), field)?.GetValue(c); }

	static FieldInfo FindField(Type type, string name)
	{
		// The search stops before object. A static field with that name is passed over, and the
		// search goes on to the base class.
		for (var t = type; t != null && t != typeof(object); t = t.BaseType)
		{
			var f = t.GetField(name, Declared);
			if (f != null && !f.IsStatic) return f;
		}
		return null;
	}

	static object Convert(object v, Type to)
	{
		// null and values already of the field's type pass through unchanged.
		if (v == null || to.IsInstanceOfType(v)) return v;
		if (to.IsArray && v is Array a)
		{
			// Arrays are rebuilt with the field's element type, converting each element. For
			// example, a FencePost[] given for a GameObject[] field becomes an array of the posts'
			// GameObjects.
			var r = Array.CreateInstance(to.GetElementType(), a.Length);
			for (int i = 0; i < a.Length; i++) r.SetValue(Convert(a.GetValue(i), to.GetElementType()), i);
			return r;
		}
		if (to == typeof(LayerMask)) return (LayerMask)System.Convert.ToInt32(v);
		if (to.IsEnum) return Enum.ToObject(to, v);
		if (v is Component comp && to == typeof(GameObject)) return comp.gameObject;
		if (v is GameObject go && typeof(Component).IsAssignableFrom(to)) return go.GetComponent(to);
		// Everything else, mostly numbers, goes through ChangeType with the invariant culture. A
		// value that cannot convert throws.
		return System.Convert.ChangeType(v, to, System.Globalization.CultureInfo.InvariantCulture);
	}

	// ---------- placeholders ----------

	/// <summary>Walks every game-script component under the roots, and the prefabs they reference, and fills
	/// each serialized object reference left unset (arrays get one element).</summary>
	public static void Fill(IEnumerable<GameObject> roots)
	{
		// Depth-first over the roots, their children and whatever the references lead to. seen
		// stops cycles within this call.
		var stack = new Stack<GameObject>(roots);
		var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
		while (stack.Count > 0)
		{
			var g = stack.Pop();
			// The cast tests the reference itself, not through UnityEngine.Object's == operator.
			if ((object)g == null || g.transform == null || !seen.Add(g)) continue;
			foreach (Transform ch in g.transform) stack.Push(ch.gameObject);
			foreach (var c in g.GetComponents<Component>())
			{
				// Every Animation without a clip gets an empty half-second clip named after its
				// object. This runs before the engine check below, so engine components get it
				// too.
				if (c is Animation anim && anim.clip == null) anim.clip = new AnimationClip { name = g.name, length = 0.5f };
				if (c.GetType().Assembly == engine || !filled.Add(c)) continue;
				setFields.TryGetValue(c, out var byBuilder);
				foreach (var f in SerializedRefs(c.GetType()))
				{
					object v = f.GetValue(c);
					// A field is kept if the builder set it. It is also kept if c is itself a
					// game-script placeholder and the field's element type is not an engine type.
					bool keep = byBuilder != null && byBuilder.Contains(f.Name) || blanks.Contains(c) && ElementType(f.FieldType).Assembly != engine;
					if (f.FieldType.IsArray)
					{
						var et = f.FieldType.GetElementType();
						var a = v as Array;
						// A missing or empty array gets one null slot, which the loop below then
						// fills. A field left at length 0 therefore ends with one blank element.
						if (!keep && (a == null || a.Length == 0)) { a = Array.CreateInstance(et, 1); f.SetValue(c, a); }
						for (int i = 0; a != null && i < a.Length; i++)
						{
							if (!keep && a.GetValue(i) == null) a.SetValue(Make(et, c, f.Name), i);
							// Kept values are walked as well, so prefabs a builder set are visited
							// and filled too.
							Walk(a.GetValue(i), stack);
						}
					}
					else if (f.FieldType.IsGenericType)
					{
						// Among generic types, SerializedRefs admits only List<T>. The first
						// generic argument is therefore the element type, and the value is an
						// IList.
						var et = f.FieldType.GetGenericArguments()[0];
						var l = v as IList;
						if (!keep && (l == null || l.Count == 0)) { l = (IList)Activator.CreateInstance(f.FieldType); l.Add(null); f.SetValue(c, l); }
						for (int i = 0; l != null && i < l.Count; i++)
						{
							if (!keep && l[i] == null) l[i] = Make(et, c, f.Name);
							Walk(l[i], stack);
						}
					}
					else
					{
						if (!keep && v == null) { v = Make(f.FieldType, c, f.Name); f.SetValue(c, v); }
						Walk(v, stack);
					}
				}
			}
		}
	}

	static Type ElementType(Type t)
	{
		return t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t;
	}

	static void Walk(object v, Stack<GameObject> stack)
	{
		var g = v is Component c ? c.gameObject : v as GameObject;
		if ((object)g == null) return;
		// Pushing the root makes a reference into any part of a prefab fill the whole prefab. The
		// object itself is pushed last, so it is popped first.
		stack.Push(g.transform.root.gameObject);
		stack.Push(g);
	}

	static readonly Dictionary<Type, List<FieldInfo>> refCache = new Dictionary<Type, List<FieldInfo>>();
	// Serialized fields (public or [SerializeField], not static) holding Object references, arrays or lists of them.
	static List<FieldInfo> SerializedRefs(Type type)
	{
		if (refCache.TryGetValue(type, out var r)) return r;
		r = new List<FieldInfo>();
		// The walk stops at the first engine type, so MonoBehaviour's own fields are never listed.
		for (var t = type; t != null && t.Assembly != engine; t = t.BaseType)
			foreach (var f in t.GetFields(Declared))
			{
				if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
				var ft = f.FieldType;
				if (ft.IsArray) ft = ft.GetElementType();
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) ft = ft.GetGenericArguments()[0];
				else if (ft.IsGenericType) continue;
				if (typeof(UnityEngine.Object).IsAssignableFrom(ft)) r.Add(f);
			}
		return refCache[type] = r;
	}

	/// <summary>A blank object of that type: a child object holding the component, or a blank asset.</summary>
	static object Make(Type t, Component ownerComponent, string name)
	{
		var owner = ownerComponent.gameObject;
		// A placeholder is a new child of the owner, named after the field. Under a prefab it
		// joins that prefab by way of Obj.
		if (t == typeof(GameObject)) return Obj(name, owner.transform);
		if (t == typeof(Transform)) return Obj(name, owner.transform).transform;
		if (typeof(Component).IsAssignableFrom(t))
		{
			var ct = Concrete(t);
			// Component, Behaviour, MonoBehaviour and abstract types without a mapping give null,
			// and the field stays unset.
			if (ct == null) return null;
			var g = Obj(name, owner.transform);
			if (typeof(Joint).IsAssignableFrom(ct)) g.AddComponent<Rigidbody>();
			if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(ct)) g.AddComponent<RectTransform>();
			var comp = g.AddComponent(ct);
			// Placeholder colliders are disabled.
			if (comp is Collider col) col.enabled = false;
			// These are the entries that make Fill's keep check leave a placeholder's own
			// game-script references unset.
			if (ct.Assembly != engine) blanks.Add(comp);
			return comp;
		}
		// 44100 samples at 44100 Hz on one channel: a one-second clip.
		if (t == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
		if (t == typeof(AnimationClip)) return new AnimationClip { name = name, length = 0.5f };
		// Texture is abstract, so a Texture field gets a Texture2D.
		if (t == typeof(Texture)) t = typeof(Texture2D);
		if (t.IsAbstract || t == typeof(UnityEngine.Object)) return null;
		// Constructors are tried in the order reflection returns them. The first one whose
		// parameters can all be supplied, and whose call does not throw, wins.
		foreach (var ctor in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			var ps = ctor.GetParameters();
			var args = new object[ps.Length];
			bool ok = true;
			for (int i = 0; i < ps.Length; i++)
			{
				var pt = ps[i].ParameterType;
				// For example, an (int, int) constructor gets 4 and 4. Any parameter that is a
				// reference type other than string rules the constructor out.
				if (pt == typeof(int)) args[i] = 4;
				else if (pt.IsValueType) args[i] = Activator.CreateInstance(pt);
				else if (pt == typeof(string)) args[i] = name;
				else ok = false;
			}
			if (!ok) continue;
			try
			{
				var o = (UnityEngine.Object)ctor.Invoke(args);
				o.name = name;
				return o;
			}
			catch (Exception) { }
		}
		// No constructor could be used, so the field stays null.
		return null;
	}

	static Type Concrete(Type t)
	{
		if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
		if (!t.IsAbstract) return t;
		// Only Collider and Renderer are mapped to concrete types: BoxCollider and MeshRenderer.
		if (t == typeof(Collider)) return typeof(BoxCollider);
		if (t == typeof(Renderer)) return typeof(MeshRenderer);
		return null;
	}
}

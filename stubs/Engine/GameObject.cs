// Stand-in for Unity's GameObject (UnityEngine): named node with a Transform, components, layer, tag and active flag.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset, keep;
		bool _active = true;
		Transform _transform;
		public Transform transform { get { return _transform; } }
		/// <summary>
		/// Any int is kept in this stub, unlike Unity, which accepts only layers 0 to 31 and
		/// reports any other value as an error.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored here, unlike Unity, which throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset, Type transformType = null)
		{
			this.name = name;
			isAsset = asset;
			_transform = (Transform)World.NewComponent(this, transformType ?? typeof(Transform));
			World.Register(this);
		}

		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy { get { return _active && !destroyed && (transform.parent == null || transform.parent.go.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (_active == value) return;
			_active = value;
			World.Refresh(this);
		}
		public void SetActiveRecursively(bool state)
		{
			_active = state;
			foreach (var t in GetComponentsInChildren<Transform>(true)) t.go._active = state;
			World.Refresh(this);
		}
		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform)) return UseRectTransform();
			var c = World.NewComponent(this, type);
			World.ApplyDefaults(c);
			World.Refresh(c);
			return c;
		}

		// As in Unity, a RectTransform takes the place of the Transform (same pose, parent and children).
		RectTransform UseRectTransform()
		{
			if (_transform is RectTransform r) return r;
			var old = _transform;
			var rt = (RectTransform)World.NewComponent(this, typeof(RectTransform), false);
			components.Remove(rt); components[components.IndexOf(old)] = rt;
			rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
			rt._parent = old._parent;
			if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
			foreach (var ch in old.children) { ch._parent = rt; rt.children.Add(ch); }
			old.destroyed = true;
			_transform = rt;
			return rt;
		}
		static bool Is(Component c, Type type) { return !c.destroyed && type.IsInstanceOfType(c); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { foreach (var c in components) if (Is(c, type)) return c; return null; }
		public T[] GetComponents<T>() { return Convert<T>(GetComponents(typeof(T))); }
		public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in components) if (Is(c, type)) l.Add(c); return l.ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			var a = GetComponentsInChildren(type, includeInactive);
			return a.Length > 0 ? a[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Convert<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var l = new List<Component>();
			Collect(this, type, includeInactive, l);
			return l.ToArray();
		}
		static void Collect(GameObject g, Type type, bool includeInactive, List<Component> l)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (var c in g.components) if (Is(c, type)) l.Add(c);
			foreach (var ch in g.transform.children.ToArray()) Collect(ch.go, type, includeInactive, l);
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t.parent)
				if (t.go.activeInHierarchy || t.go == this) { var c = t.go.GetComponent(type); if (c != null) return c; }
			return null;
		}
		static T[] Convert<T>(Component[] a) { var r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i]; return r; }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!World.Send(this, methodName, value, true) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (var t in GetComponentsInChildren<Transform>(false)) any |= World.Send(t.go, methodName, parameter, true);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

	}
}

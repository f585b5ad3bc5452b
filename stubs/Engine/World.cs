// Stand-in for Unity's player loop and object registry (UnityEngine): lifecycle messages, coroutines, Instantiate copying, destroys, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class World
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static bool building;
		internal static int defer;
		static bool dirty;
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(World).Assembly;

		internal static void Clear()
		{
			foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
			objects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear(); pendingDestroy.Clear();
			building = false; defer = 0;
		}

		internal static void Register(GameObject g) { objects.Add(g); }
		internal static bool IsAsset(GameObject g)
		{
			for (var t = g.transform; t != null; t = t._parent) if (t.go.isAsset) return true;
			return false;
		}

		// ---------- components and lifecycle ----------
		internal static Component NewComponent(GameObject g, Type type, bool require = true)
		{
			if (require && g.transform != null)
				foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (g.GetComponent(r.m_Type0) == null) g.AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = g;
			g.components.Add(c);
			if (c is MonoBehaviour mb)
			{
				mb.update = Delegate(mb, "Update");
				mb.lateUpdate = Delegate(mb, "LateUpdate");
				behaviours.Add(mb);
			}
			return c;
		}
		static Action Delegate(MonoBehaviour mb, string name)
		{
			var m = Method(mb.GetType(), name, 0);
			return m != null && m.ReturnType == typeof(void) ? (Action)System.Delegate.CreateDelegate(typeof(Action), mb, m) : null;
		}

		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		// A method of that name taking `args` parameters (-1: 0 or 1), private ones and inherited ones included.
		internal static MethodInfo Method(Type type, string name, int args)
		{
			var key = (type, name, args);
			if (methods.TryGetValue(key, out var found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(All))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && (args < 0 ? n <= 1 : n == args)) { found = m; if (n == 1 || args >= 0) break; }
				}
			return methods[key] = found;
		}
		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
		{
			var m = Method(mb.GetType(), name, withArg ? -1 : 0);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is IEnumerator e) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException e) { Host.Fail(e.InnerException); }
			catch (ArgumentException e) { Host.Fail(e); }
			return true;
		}
		internal static bool Send(GameObject g, string name, object value, bool withArg)
		{
			bool any = false;
			foreach (var c in g.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) any |= Call(mb, name, value, withArg);
			return any;
		}

		internal static void EnabledChanged(Behaviour b) { Refresh(b); }
		internal static void Refresh(GameObject g)
		{
			if (building || defer > 0) return;
			foreach (var c in g.components.ToArray()) Refresh(c);
			foreach (var ch in g.transform.children.ToArray()) Refresh(ch.go);
		}
		internal static void Refresh(Component c)
		{
			if (building || defer > 0 || !(c is MonoBehaviour mb) || mb.destroyed || IsAsset(mb.go)) return;
			bool active = mb.go.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
				if (mb.destroyed) return;
				active = mb.go.activeInHierarchy;
			}
			bool on = active && mb.enabled;
			if (on && !mb.onEnabled)
			{
				mb.onEnabled = true;
				if (!mb.started) pendingStart.Add(mb);
				Call(mb, "OnEnable");
			}
			else if (!on && mb.onEnabled)
			{
				mb.onEnabled = false;
				Call(mb, "OnDisable");
			}
			if (!active) StopCoroutines(mb, null);
		}
		internal static void FlushBuild()
		{
			building = false;
			foreach (var g in objects.ToArray()) if (!g.destroyed) foreach (var c in g.components.ToArray()) Refresh(c);
		}

		// ---------- the frame ----------
		internal static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				var list = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (var mb in list)
				{
					if (mb.destroyed || mb.started) continue;
					if (!mb.onEnabled) continue;
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}
		internal static void Update(bool late)
		{
			foreach (var mb in behaviours.ToArray())
			{
				var a = late ? mb.lateUpdate : mb.update;
				if (a == null || !mb.started || !mb.onEnabled || mb.destroyed) continue;
				try { a(); } catch (Exception e) { Host.Fail(e); }
			}
		}

		// ---------- coroutines ----------
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) return null;
			if (mb.destroyed || !mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}
		static void Step(Coroutine c)
		{
			c.frame = Time.frameCount;
			c.wait = null;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Host.Fail(e); more = false; }
			if (!more || c.done)
			{
				c.done = true;
				foreach (var p in coroutines.ToArray()) if (p.wait == (object)c && Alive(p)) Step(p);
				return;
			}
			var y = c.routine.Current;
			if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
			else if (y is IEnumerator e && !(y is CustomYieldInstruction)) y = StartCoroutine(c.owner, e);
			c.wait = y;
		}
		static bool Alive(Coroutine c)
		{
			if (!c.done && (c.owner.destroyed || !c.owner.go.activeInHierarchy)) c.done = true;
			return !c.done;
		}
		internal static void TickCoroutines()
		{
			foreach (var c in coroutines.ToArray())
			{
				if (!Alive(c) || c.frame == Time.frameCount) continue;
				var y = c.wait;
				if (y is WaitForEndOfFrame) continue;
				if (y is WaitForSeconds && Time.time < c.until) continue;
				if (y is Coroutine co && !co.done) continue;
				if (y is CustomYieldInstruction cy && cy.keepWaiting) continue;
				// Anything else yielded resumes on the next frame, an AsyncOperation included;
				// Unity holds a coroutine that yields an AsyncOperation until the operation is
				// done.
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
		internal static void StopCoroutines(MonoBehaviour mb, IEnumerator routine)
		{
			foreach (var c in coroutines) if (c.owner == (object)mb && (routine == null || c.routine == routine)) c.done = true;
		}

		internal static void EndOfFrame()
		{
			foreach (var c in coroutines.ToArray())
				if (c.wait is WaitForEndOfFrame && Alive(c)) Step(c);
			coroutines.RemoveAll(c => c.done);
			if (pendingDestroy.Count > 0)
			{
				var due = pendingDestroy.FindAll(p => p.Value <= Time.time);
				pendingDestroy.RemoveAll(p => p.Value <= Time.time);
				foreach (var p in due) DestroyNow(p.Key);
			}
			if (dirty)
			{
				dirty = false;
				objects.RemoveAll(g => g.destroyed);
				behaviours.RemoveAll(b => b.destroyed);
			}
		}

		// ---------- destroy ----------
		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			dirty = true;
			if (obj is Transform tr) { Debug.LogError("Can't destroy Transform component of '" + tr.name + "'."); return; }
			if (obj is GameObject g)
			{
				var all = g.GetComponentsInChildren<Transform>(true);
				foreach (var t in all) foreach (var c in t.go.components.ToArray()) if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
				foreach (var t in all) foreach (var c in t.go.components.ToArray()) if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) { mb.awoken = false; Call(mb, "OnDestroy"); }
				if (g.transform._parent != null) g.transform._parent.children.Remove(g.transform);
				foreach (var t in all) { t.go.destroyed = true; foreach (var c in t.go.components) c.destroyed = true; }
				return;
			}
			if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
					if (mb.awoken) { mb.awoken = false; Call(mb, "OnDestroy"); }
				}
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}
		internal static void DontDestroyOnLoad(Object target)
		{
			var g = target is Component c ? c.go : target as GameObject;
			if (g != null) g.transform.root.go.keep = true;
		}
		internal static void UnloadScene()
		{
			foreach (var g in objects.ToArray())
				if (!g.destroyed && g.transform._parent == null && !g.keep && !IsAsset(g)) DestroyNow(g);
			pendingDestroy.RemoveAll(p => p.Key == null);
			coroutines.RemoveAll(c => !Alive(c));
		}

		// ---------- find ----------
		internal static Object[] FindObjectsOfType(Type type)
		{
			var l = new List<Object>();
			foreach (var g in objects)
			{
				if (g.destroyed || !g.activeInHierarchy || IsAsset(g)) continue;
				if (type.IsInstanceOfType(g)) { l.Add(g); continue; }
				foreach (var c in g.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
			}
			return l.ToArray();
		}

		// ---------- Instantiate ----------
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3 pos, Quaternion rot, bool posGiven)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.go;
			if (srcGo == null)
			{
				// Any Object that is neither a GameObject nor a Component is a shallow member copy
				// here, so the clone shares its arrays and lists with the original; Unity copies
				// the serialized data instead.
				var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.id = Object.NewId();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			defer++;
			GameObject root;
			try
			{
				root = CloneTree(srcGo, map);
				var st = srcGo.transform;
				root.transform.localPosition = st.position; root.transform.localRotation = st.rotation; root.transform.localScale = st.lossyScale;
				foreach (var kv in map) if (kv.Key is Component oc) CopyFields(oc, (Component)kv.Value, map);
				root.name = srcGo.name + "(Clone)";
				if (parent != null) root.transform.SetParent(parent, worldSpace);
				if (posGiven) { root.transform.position = pos; root.transform.rotation = rot; }
			}
			finally { defer--; }
			Refresh(root);
			return original is GameObject ? root : map[original];
		}
		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name, false, src.transform.GetType());
			map[src] = g; map[src.transform] = g.transform;
			g.layer = src.layer; g.tag = src.tag;
			if (!src.activeSelf) g.SetActive(false);
			var st = src.transform; var t = g.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (var c in src.components)
				if (c != st && !c.destroyed) map[c] = NewComponent(g, c.GetType(), false);
			foreach (var ch in st.children)
			{
				if (ch.go.destroyed) continue;
				var cg = CloneTree(ch.go, map);
				cg.transform._parent = t; t.children.Add(cg.transform);
			}
			return g;
		}

		static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		// Fields Instantiate copies: every instance field of an engine type, the serialized fields of a game type.
		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var r)) return r;
			var l = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(All))
				{
					if (t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
					if (t.Assembly == engine || Serialized(f)) l.Add(f);
				}
			return fieldCache[type] = l.ToArray();
		}
		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return SerializableType(f.FieldType, true);
		}
		static bool SerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && SerializableType(t.GetGenericArguments()[0], false);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(System.Delegate).IsAssignableFrom(t)) return false;
			if (t.Assembly == engine) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool eng = src.GetType().Assembly == engine;
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, eng));
			if (!eng) Defaults(dst, 0);
		}
		static object Copy(object v, Dictionary<Object, Object> map, bool eng)
		{
			if (v == null || v is string || v is System.Delegate) return v;
			if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, eng), i);
				return na;
			}
			if (v is IList list && t.IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in list) nl.Add(Copy(e, map, eng));
				return nl;
			}
			if (v is IDictionary d && t.IsGenericType)
			{
				var nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) nd[e.Key] = Copy(e.Value, map, eng);
				return nd;
			}
			if (t.Assembly == engine)
			{
				if (t.IsValueType && t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length == 0) return v;
				var c = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
				foreach (var f in AllFields(t)) f.SetValue(c, Copy(f.GetValue(v), map, true));
				return c;
			}
			if (!eng && SerializableType(t, false))
			{
				var c = Activator.CreateInstance(t, true);
				foreach (var f in AllFields(t)) if (Serialized(f)) f.SetValue(c, Copy(f.GetValue(v), map, false));
				return c;
			}
			return v;
		}
		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (var f in t.GetFields(All)) if (!f.IsStatic) yield return f;
		}

		// Unity's defaults for serialized fields left null: "", empty arrays and lists, new [Serializable] objects.
		internal static void ApplyDefaults(Component c) { if (c.GetType().Assembly != engine) Defaults(c, 0); }
		static void Defaults(object o, int depth)
		{
			if (depth > 6) return;
			foreach (var f in o is Component ? Fields(o.GetType()) : AllFields(o.GetType()))
			{
				if (!(o is Component) && !Serialized(f)) continue;
				var ft = f.FieldType;
				var v = f.GetValue(o);
				if (v == null)
				{
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (!typeof(Object).IsAssignableFrom(ft) && ft.IsClass && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) v = Activator.CreateInstance(ft, true);
					else continue;
					f.SetValue(o, v);
				}
				if (!(v is Object) && !(v is string) && ft.IsClass && !ft.IsArray && !(v is IList) && ft.Assembly != engine) Defaults(v, depth + 1);
			}
		}
	}
}

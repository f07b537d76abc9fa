// Stand-in for the Unity engine: objects, components, messages, coroutines, frames and scene loading.
// It runs the game's scripts as the engine would, without drawing anything. Engine is the part the host
// program and the tests drive (scenes, prefabs, frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

		/// <summary>
		/// A destroyed object compares equal to null, as in the engine.
		/// </summary>
		public static bool operator ==(Object a, Object b)
		{
			if ((object)a == null || (object)b == null) return !Alive(a) && !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// Gives just the name in this stub, unlike Unity, which appends the type in parentheses,
		/// as in "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name; }

		public static Object Instantiate(Object original) { return Engine.Clone(original); }

		public static void Destroy(Object o, float t = 0) { Engine.Destroy(o, t); }

		public static void DontDestroyOnLoad(Object o)
		{
			// For a child object or a component on one, this stub walks up and keeps the root with
			// everything under it, unlike Unity, which only warns and keeps nothing unless the
			// object is a root.
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			var all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		/// <summary>
		/// Active objects only; the array's element type is the one asked for.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.objects)
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			var array = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) array[i] = found[i];
			return array;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool template;
		internal bool keep;
		internal bool wasActive;
		bool active = true;
		readonly Transform ownTransform;

		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.Attach(this);
			Engine.objects.Add(this);
			wasActive = !Engine.loading;
		}

		public GameObject() : this("New Game Object") { }

		public Transform transform { get { return ownTransform; } }
		public bool activeSelf { get { return active; } }

		/// <summary>
		/// A template (prefab) and everything under it is never active in the scene.
		/// </summary>
		public bool activeInHierarchy
		{
			get
			{
				if (!active || destroyed || template) return false;
				return transform.parent == null || transform.parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (destroyed || active == value) return;
			active = value;
			Engine.UpdateActivity(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			components.Add(c);
			if (activeInHierarchy && wasActive) Engine.Wake(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			var found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found) where T : Component
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T) found.Add((T)c);
			for (int i = 0; i < go.transform.childCount; i++) Collect(go.transform.GetChild(i).gameObject, found);
		}

		/// <summary>
		/// Calls the parameterless method of that name, public or not, on every component; one that
		/// returns IEnumerator is started as a coroutine.
		/// </summary>
		public void SendMessage(string methodName)
		{
			// A method name that no component has is silently ignored in this stub, unlike Unity,
			// whose SendMessage by default logs an error that the message has no receiver.
			foreach (Component c in components.ToArray()) Engine.Send(c, methodName);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			return Engine.objects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		GameObject owner;
		internal bool awake, started, enabledCalled;

		internal void Attach(GameObject go) { owner = go; }

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(); }

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (value && gameObject.activeInHierarchy) Engine.Wake(this);
				else if (!value) Engine.Sleep(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			// A name with no such parameterless method gives a finished Coroutine and logs nothing
			// in this stub, unlike Unity, which logs an error that the coroutine couldn't be
			// started.
			return Engine.StartCoroutine(this, Engine.Call(this, methodName) as IEnumerator, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in Engine.coroutines)
				if (co.owner == this && co.methodName == methodName) co.done = true;
		}
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal float waitUntil;
		internal Coroutine waitFor;
		internal int steppedFrame;
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>
		/// Re-parenting keeps the local values.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null) parentTransform.children.Remove(this);
				// Unlike Unity, whose parent setter keeps the world position and changes the local
				// values, this stub leaves localPosition, localRotation and localScale as they
				// were, so the object moves with its new parent.
				parentTransform = value;
				if (value != null) value.children.Add(this);
				Engine.UpdateActivity(gameObject);
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
	}

	/// <summary>
	/// The engine's own part: scenes, prefabs, frames, messages and destruction. The host program and
	/// the tests call it; the game's scripts reach it only through the scripting API above.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int pendingScene = -1;
		static int frame;
		internal static bool loading;

		/// <summary>
		/// Exceptions thrown by scripts during messages and coroutines; the engine logs them and goes on.
		/// </summary>
		public static readonly List<Exception> errors = new List<Exception>();

		public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

		/// <summary>
		/// Registers a scene under the next build index; build creates its objects.
		/// </summary>
		public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		/// <summary>
		/// A template object that gets no messages; Resources.Load finds it by name.
		/// </summary>
		public static GameObject Template(string name)
		{
			var go = new GameObject(name);
			go.template = true;
			go.wasActive = false;
			prefabs[name] = go;
			return go;
		}

		internal static void LoadScene(int index) { pendingScene = index; }
		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }

		public static void Run(float seconds, float deltaTime = 1 / 30f)
		{
			for (float t = 0; t < seconds; t += deltaTime) Frame(deltaTime);
		}

		/// <summary>
		/// One frame: a pending scene load, Start, Update, coroutines, then the destruction that is due.
		/// </summary>
		public static void Frame(float deltaTime = 1 / 30f)
		{
			frame++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			if (pendingScene >= 0)
			{
				int index = pendingScene;
				pendingScene = -1;
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parent == null && !go.keep && !go.template) DestroyNow(go);
				Application.loadedLevel = index;
				Application.loadedLevelName = scenes[index].Key;
				loading = true;
				scenes[index].Value();
				loading = false;
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parent == null) UpdateActivity(go);
			}
			var behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components)
					if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.started || !b.enabledCalled || b.destroyed) continue;
				b.started = true;
				Send(b, "Start");
			}
			foreach (MonoBehaviour b in behaviours)
				if (b.started && b.enabledCalled && !b.destroyed) Send(b, "Update");
			foreach (Coroutine co in coroutines.ToArray())
				if (co.steppedFrame != frame) Step(co);
			coroutines.RemoveAll(co => co.done);
			foreach (var d in doomed.ToArray())
			{
				if (d.Value > Time.time) continue;
				doomed.Remove(d);
				DestroyNow(d.Key);
			}
			Input.EndFrame();
		}

		/// <summary>
		/// Destroys every object and forgets scenes, prefabs and time, for a fresh start.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			coroutines.Clear();
			scenes.Clear();
			prefabs.Clear();
			doomed.Clear();
			errors.Clear();
			pendingScene = -1;
			Time.time = 0;
			Application.loadedLevelName = "";
			Application.openedURLs.Clear();
			AudioSource.played.Clear();
		}

		static MethodInfo Method(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			return m;
		}

		internal static object Call(Component c, string name)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				Fail(e.InnerException);
				return null;
			}
		}

		internal static void Send(Component c, string name)
		{
			object result = Call(c, name);
			if (result is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)result, null);
		}

		static void Fail(Exception e)
		{
			errors.Add(e);
			Debug.LogError(e);
		}

		/// <summary>
		/// Awake once, then OnEnable when the component is enabled.
		/// </summary>
		internal static void Wake(Component c)
		{
			if (!c.awake)
			{
				c.awake = true;
				Send(c, "Awake");
			}
			var b = c as Behaviour;
			if (b != null && b.isEnabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
			{
				b.enabledCalled = true;
				Send(b, "OnEnable");
			}
		}

		internal static void Sleep(Component c)
		{
			if (!c.enabledCalled) return;
			c.enabledCalled = false;
			foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
			Send(c, "OnDisable");
		}

		/// <summary>
		/// Sends the messages of a change of activity to the object and everything under it; while a
		/// scene is being built they wait until all its objects are there, as the engine's load does.
		/// </summary>
		internal static void UpdateActivity(GameObject go)
		{
			if (loading) return;
			bool now = go.activeInHierarchy;
			if (now != go.wasActive)
			{
				go.wasActive = now;
				foreach (Component c in go.components.ToArray())
				{
					if (now) Wake(c);
					else Sleep(c);
				}
			}
			for (int i = 0; i < go.transform.childCount; i++) UpdateActivity(go.transform.GetChild(i).gameObject);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var co = new Coroutine { owner = owner, methodName = methodName };
			if (routine == null || owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				co.done = true;
				if (routine != null) Debug.LogWarning("Coroutine couldn't be started because the game object is inactive");
				return co;
			}
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		/// <summary>
		/// Runs a coroutine up to its next yield: null waits a frame, WaitForSeconds game time, a
		/// Coroutine its end, and a nested IEnumerator runs in place.
		/// </summary>
		static void Step(Coroutine co)
		{
			if (co.done) return;
			if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
			if (co.waitUntil > Time.time + 0.0001f) return;
			if (co.waitFor != null && !co.waitFor.done) return;
			co.waitFor = null;
			co.steppedFrame = frame;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Fail(e);
					co.done = true;
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds)
				{
					co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
					return;
				}
				if (y is Coroutine)
				{
					if (((Coroutine)y).done) continue;
					co.waitFor = (Coroutine)y;
					return;
				}
				if (y is IEnumerator)
				{
					co.stack.Push((IEnumerator)y);
					continue;
				}
				return;
			}
		}

		internal static void Destroy(Object o, float t)
		{
			if (o == null) return;
			doomed.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			var go = o as GameObject;
			if (go == null)
			{
				var c = (Component)o;
				Sleep(c);
				if (c.awake) Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			go.destroyed = true;
			UpdateActivity(go);
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			Finish(go);
		}

		/// <summary>
		/// A destroyed object keeps its components and children, so that scripts still holding it
		/// do no harm; it only leaves the scene and compares equal to null.
		/// </summary>
		static void Finish(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
			{
				child.gameObject.destroyed = true;
				Finish(child.gameObject);
			}
			foreach (Component c in go.components.ToArray())
			{
				if (c.awake) Send(c, "OnDestroy");
				c.destroyed = true;
			}
			go.transform.destroyed = true;
			objects.Remove(go);
		}

		/// <summary>
		/// Copies a whole object tree with its components' field values; references into the original
		/// tree point into the copy. The copy wakes once all its fields are set.
		/// </summary>
		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, map);
			copy.name = source.name + "(Clone)";
			copy.template = true;
			foreach (var pair in map)
				if (!(pair.Key is Transform) && !(pair.Key is GameObject)) CopyFields(pair.Key, pair.Value, map);
			copy.template = false;
			bool wasLoading = loading;
			loading = false;
			UpdateActivity(copy);
			loading = wasLoading;
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name);
			go.template = true;
			go.wasActive = false;
			go.tag = source.tag;
			go.SetActive(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(go);
				go.components.Add(copy);
				map[c] = copy;
			}
			for (int i = 0; i < source.transform.childCount; i++)
			{
				GameObject child = CloneTree(source.transform.GetChild(i).gameObject, map);
				child.template = false;
				child.transform.parent = go.transform;
			}
			return go;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private fields are copied here too, unlike Unity's Instantiate, which copies
					// only serialized fields (public ones or those marked SerializeField) and
					// leaves other private fields at their defaults.
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object value = f.GetValue(from);
					bool serialized = value == null || value is string || value is Object || value is IList || f.FieldType.IsValueType
						|| value.GetType().IsSerializable && value.GetType().Assembly == typeof(Engine).Assembly;
					if (!serialized) continue;
					f.SetValue(to, CopyValue(value, map));
				}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			var o = value as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			var array = value as Array;
			if (array != null && array.Rank == 1)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			var list = value as IList;
			if (list != null && !(list is Array))
			{
				var copy = (IList)Activator.CreateInstance(list.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			return value;
		}
	}
}

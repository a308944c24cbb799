// Stand-in for the Unity engine (UnityEngine.dll): objects with Unity's null rules, the hierarchy, components,
// Instantiate through the Internal_* methods, and the player loop that a host drives frame by frame. Only the
// members that the plug-in and the other stand-ins call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public class Object
	{
		internal static readonly List<Object> all = new List<Object>();
		internal bool destroyed;
		private string m_Name = "";

		public Object()
		{
			all.Add(this);
		}
		public virtual string name { get => m_Name; set => m_Name = value; }

		private static bool Alive(Object o) => !(o is null) && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		/// <summary>
		/// Two distinct destroyed objects compare equal here, since neither is alive, whereas Unity
		/// compares their instance IDs and finds them different.
		/// </summary>
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name;

		/// <summary>Takes effect at the end of the frame, as in Unity.</summary>
		public static void Destroy(Object obj)
		{
			if (Alive(obj) && !Engine.destroyQueue.Contains(obj))
				Engine.destroyQueue.Add(obj);
		}
		public static void DestroyImmediate(Object obj)
		{
			if (Alive(obj))
				obj.Kill();
		}
		internal virtual void Kill()
		{
			destroyed = true;
			all.Remove(this);
		}

		/// <summary>
		/// Only components on active objects are searched, so a type that is not a component, such
		/// as GameObject, gives null here, unlike Unity.
		/// </summary>
		public static Object FindObjectOfType(Type type) => all.OfType<Component>().FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);

		public static T Instantiate<T>(T original) where T : Object => (T)Internal_CloneSingle(original);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object => (T)Internal_CloneSingleWithParent(original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position) where T : Object => (T)Internal_InstantiateSingle_Injected(original, ref position);
		public static T Instantiate<T>(T original, Vector3 position, Transform parent) where T : Object => (T)Internal_InstantiateSingleWithParent_Injected(original, parent, ref position);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Object Internal_CloneSingle(Object data) => Clone(data, null, true, null);
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Object Internal_CloneSingleWithParent(Object data, Transform parent, bool worldPositionStays) => Clone(data, parent, worldPositionStays, null);
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Object Internal_InstantiateSingle_Injected(Object data, ref Vector3 pos) => Clone(data, null, true, pos);
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Object Internal_InstantiateSingleWithParent_Injected(Object data, Transform parent, ref Vector3 pos) => Clone(data, parent, true, pos);

		private static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is Component) && !(original is GameObject))
			{
				var copy = (Object)original.MemberwiseClone();
				all.Add(copy);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var source = original as GameObject ?? ((Component)original).gameObject;
			var clone = CloneTree(source);
			clone.name = source.name + "(Clone)";
			clone.transform.SetParent(parent, worldPositionStays);
			if (position.HasValue)
				clone.transform.position = position.Value;
			// Awake is sent to every cloned behaviour, including those on inactive objects,
			// whereas Unity holds it back until the object is first active.
			foreach (var behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true))
				behaviour.Call("Awake");
			return original is GameObject ? clone : (Object)clone.GetComponent(original.GetType());
		}
		private static GameObject CloneTree(GameObject source)
		{
			var gameObject = (GameObject)source.MemberwiseClone();
			all.Add(gameObject);
			gameObject.components = source.components.Select(c =>
			{
				// This is a shallow copy, so reference fields still point at the original's
				// objects, whereas Unity remaps references inside the copied hierarchy to the
				// clones.
				var copy = (Component)c.MemberwiseClone();
				all.Add(copy);
				copy.gameObject = gameObject;
				copy.OnCloned();
				return copy;
			}).ToList();
			foreach (var child in source.transform.children)
				CloneTree(child.gameObject).transform.SetParent(gameObject.transform, false);
			return gameObject;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		private bool m_Active = true;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			var transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			foreach (var type in components.Where(t => t != typeof(RectTransform)))
				AddComponent(type);
		}

		public Transform transform => (Transform)components[0];
		public bool activeSelf => m_Active;
		public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) => m_Active = value;

		public Component AddComponent(Type componentType)
		{
			var component = (Component)Activator.CreateInstance(componentType, true);
			component.gameObject = this;
			components.Add(component);
			(component as MonoBehaviour)?.Call("Awake");
			return component;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Walk(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		private IEnumerable<GameObject> Walk(bool includeInactive)
		{
			if (!includeInactive && !m_Active) yield break;
			yield return this;
			foreach (var child in transform.children.ToArray())
				foreach (var gameObject in child.gameObject.Walk(includeInactive))
					yield return gameObject;
		}

		/// <summary>"A/B/C" from a root object; only active objects are found, as in Unity.</summary>
		public static GameObject Find(string name)
		{
			// A name without a slash matches root objects only, whereas Unity finds an active
			// object of that name anywhere in the hierarchy.
			var parts = name.Split(new[] { '/' }, 2);
			foreach (var root in all.OfType<GameObject>().Where(go => go.transform.parent == null && go.name == parts[0]).ToArray())
			{
				var transform = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
				if (transform != null && transform.gameObject.activeInHierarchy)
					return transform.gameObject;
			}
			return null;
		}

		internal override void Kill()
		{
			foreach (var child in transform.children.ToArray())
				child.gameObject.Kill();
			transform.SetParent(null, true);
			foreach (var component in components.ToArray())
				component.Kill();
			base.Kill();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		internal virtual void OnCloned() { }
		internal override void Kill()
		{
			gameObject.components.Remove(this);
			base.Kill();
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		private Transform m_Parent;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		public Transform parent => m_Parent;
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			var position = this.position;
			var scale = lossyScale;
			m_Parent?.children.Remove(this);
			m_Parent = parent;
			parent?.children.Add(this);
			if (worldPositionStays)
			{
				this.position = position;
				localScale = parent == null ? scale : Vector3.Divide(scale, parent.lossyScale);
			}
		}
		public Vector3 lossyScale => m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);
		public Vector3 position
		{
			// No rotation is modelled, so the world position is the parent's position plus the
			// local position scaled by the parent's lossy scale, and it matches Unity only under
			// unrotated parents.
			get => m_Parent == null ? localPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, localPosition);
			set => localPosition = m_Parent == null ? value : Vector3.Divide(value - m_Parent.position, m_Parent.lossyScale);
		}
		public void SetSiblingIndex(int index)
		{
			m_Parent.children.Remove(this);
			m_Parent.children.Insert(index, this);
		}
		public int GetSiblingIndex() => m_Parent.children.IndexOf(this);
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform Find(string n)
		{
			var transform = this;
			foreach (var part in n.Split('/'))
				if ((transform = transform.children.FirstOrDefault(child => child.name == part)) == null)
					return null;
			return transform;
		}
		/// <summary>
		/// This walks a copy taken now, so children added or removed during the loop are not seen,
		/// whereas Unity's enumerator reads each child by index as it goes.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		internal override void OnCloned()
		{
			children = new List<Transform>();
			m_Parent = null;
		}
	}

	/// <summary>Offsets stand for the rect; sizeDelta is their difference and grows about the middle.</summary>
	public sealed class RectTransform : Transform
	{
		public Vector2 offsetMin;
		public Vector2 offsetMax;
		public Vector2 sizeDelta
		{
			get => offsetMax - offsetMin;
			set
			{
				var half = (value - sizeDelta) / 2f;
				offsetMin -= half;
				offsetMax += half;
			}
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		internal object Call(string method)
		{
			try
			{
				return GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
			}
			catch (TargetInvocationException ex)
			{
				Console.Error.WriteLine($"Exception in {GetType().Name}.{method}: {ex.InnerException}");
				return null;
			}
		}
	}

	public sealed class WaitForEndOfFrame { }
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
	}

	public static class Application
	{
		public static string productName { get; set; } = "StudioNEOV2";
	}
	public static class Screen
	{
		public static int height { get; set; } = 1080;
	}
	public static class Time
	{
		public static int frameCount { get; internal set; }
	}
	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
	}

	/// <summary>
	/// The player loop that a host calls once a frame: Start before a behaviour's first frame, coroutines waiting
	/// on null, OnGUI of every behaviour from native code, coroutines waiting on WaitForEndOfFrame, then the
	/// deferred destroys.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<Object> destroyQueue = new List<Object>();
		private static List<Coroutine> nextFrame = new List<Coroutine>();
		private static List<Coroutine> endOfFrame = new List<Coroutine>();

		[DllImport("libunitystub.so")]
		private static extern void stub_run_on_thread(IntPtr function);

		public static void RunFrame()
		{
			Time.frameCount++;
			foreach (var behaviour in Behaviours().Where(b => !b.started))
			{
				behaviour.started = true;
				if (behaviour.Call("Start") is IEnumerator routine)
					StartCoroutine(behaviour, routine);
			}
			Resume(ref nextFrame);
			// OnGUI runs once per behaviour per frame, whereas Unity calls it for each GUI event.
			// Update and LateUpdate are never sent.
			foreach (var behaviour in Behaviours())
			{
				var method = behaviour.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (method == null) continue;
				var onGui = (Action)Delegate.CreateDelegate(typeof(Action), behaviour, method);
				stub_run_on_thread(Marshal.GetFunctionPointerForDelegate(onGui));
				GC.KeepAlive(onGui);
			}
			Resume(ref endOfFrame);
			foreach (var obj in destroyQueue.ToArray())
				Object.DestroyImmediate(obj);
			destroyQueue.Clear();
		}
		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				RunFrame();
		}
		private static MonoBehaviour[] Behaviours() => Object.all.OfType<MonoBehaviour>().Where(b => b.enabled && !destroyQueue.Contains(b) && b.gameObject.activeInHierarchy).ToArray();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = owner, routine = routine };
			Step(coroutine);
			return coroutine;
		}
		private static void Resume(ref List<Coroutine> list)
		{
			var current = list;
			list = new List<Coroutine>();
			foreach (var coroutine in current)
				Step(coroutine);
		}
		private static void Step(Coroutine coroutine)
		{
			// Only destroying the owner ends a coroutine, whereas Unity also stops it when the
			// owner's object is deactivated.
			if (!coroutine.owner) return;
			try
			{
				if (!coroutine.routine.MoveNext()) return;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"Exception in a coroutine of {coroutine.owner.GetType().Name}: {ex}");
				return;
			}
			(coroutine.routine.Current is WaitForEndOfFrame ? endOfFrame : nextFrame).Add(coroutine);
		}
	}
}

// Stand-in for the Unity engine's objects and frame loop (UnityEngine): only the members the game
// calls. The engine itself is not rebuilt; Engine is the host side that a player would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }
		public static T Instantiate<T>(T original) where T : Object => (T)original.Clone(null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)original.Clone(parent);
		/// <summary>
		/// Removes a GameObject and its children at once and ignores anything else; Unity waits
		/// until the end of the frame and can also destroy a component.
		/// </summary>
		public static void Destroy(Object obj) => (obj as GameObject)?.Remove();
		internal Object Copy() => (Object)MemberwiseClone();
		protected virtual Object Clone(Transform parent) {
			var copy = Copy();
			copy.name += "(Clone)";
			return copy;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		public void StartCoroutine(IEnumerator routine) {
			// Yielded values are ignored here: each later step comes one frame after the last,
			// while Unity honours waits such as WaitForSeconds.
			if (routine.MoveNext()) Engine.coroutines.Add(routine);
		}
		internal void Call(string method) =>
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditModeAttribute : Attribute { }

	public class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public Transform transform;
		public bool activeSelf = true;

		public GameObject(string name, params Type[] components) {
			this.name = name;
			transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			all.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) { activeSelf = value; }

		public static GameObject Find(string name) => all.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

		public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		Component Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
			(c as MonoBehaviour)?.Call("Awake");
			return c;
		}

		internal void Remove() {
			foreach (Transform child in transform.children.ToList()) child.gameObject.Remove();
			transform.SetParent(null);
			all.Remove(this);
		}

		protected override Object Clone(Transform parent) {
			var copy = new GameObject(name + "(Clone)") { activeSelf = activeSelf };
			var t = copy.transform;
			(t.localPosition, t.localRotation, t.localScale) = (transform.localPosition, transform.localRotation, transform.localScale);
			t.SetParent(parent);
			foreach (var c in components.Where(c => c != transform)) copy.Attach((Component)c.Copy());
			foreach (Transform child in transform) child.gameObject.Clone(t);
			return copy;
		}
	}

	public class Transform : Component, IEnumerable {
		public Transform parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.GetEnumerator();

		public void SetParent(Transform p) {
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}

		public Vector3 localEulerAngles { set { localRotation = Quaternion.Euler(value); } }
		public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
		public Vector3 position => TransformPoint(Vector3.zero);

		public Vector3 TransformPoint(Vector3 p) {
			var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return parent == null ? local : parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parent != null) p = parent.InverseTransformPoint(p);
			var v = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		// Turns the forward axis (+z) toward the target.
		public void LookAt(Vector3 target) {
			var d = (target - position).normalized;
			var look = Quaternion.Euler(-MathF.Asin(d.y) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
			localRotation = parent == null ? look : Quaternion.Inverse(parent.rotation) * look;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta;
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	// The host side of the engine: runs frames as Unity does.
	public static class Engine {
		internal static List<IEnumerator> coroutines = new List<IEnumerator>();

		public static void Reset() {
			GameObject.all.Clear();
			coroutines.Clear();
			PlayerPrefs.DeleteAll();
			Lean.LeanTouch.Fingers.Clear();
			Time.time = 0;
		}

		public static void RunFrame() {
			foreach (var b in GameObject.all.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>().Where(b => b.enabled && o.activeInHierarchy).ToList())) {
				if (!b.started) {
					b.started = true;
					b.Call("Start");
				}
				b.Call("Update");
			}
			foreach (var routine in coroutines.ToList()) {
				if (!routine.MoveNext()) coroutines.Remove(routine);
			}
			Time.time += Time.deltaTime;
		}
	}
}

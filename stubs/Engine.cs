// Stand-in for the Unity engine: runs frames as the engine does (Awake, Start, Update, coroutines,
// Destroy and OnDestroy at the end of the frame), loads the start's scenes, and, as the renderer's
// stand-in, prints what a player sees after each frame in which the screen changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
		public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard error, which keeps logs off the screen the start prints to standard
		/// output; Unity writes to its console and log file instead.
		/// </summary>
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
	}

	public static class Input
	{
		internal static bool clicked;
		/// <summary>
		/// Reads only the flag the start sets for a typed click, true for button 0 alone; Unity
		/// reads the real mouse.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => clicked && button == 0;
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class Object
	{
		public static void Destroy(GameObject obj)
		{
			obj.destroyed = true;
			Engine.doomed.Add(obj);
		}

		public static void DontDestroyOnLoad(GameObject target) => target.kept = true;

		/// <summary>
		/// Copies the object with its children and their public and [SerializeField] fields; references
		/// into the copied hierarchy, listeners included, point at the copies.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			var map = new Dictionary<object, object>();
			var copy = Copy(original, parent.gameObject, map);
			foreach (var (from, to) in map)
			{
				for (var t = from.GetType(); from is Component && t != typeof(Component); t = t.BaseType)
				{
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
						var value = f.GetValue(from);
						f.SetValue(to, value is UnityEventBase e ? e.Copy(map) : value != null && map.TryGetValue(value, out var m) ? m : value);
					}
				}
			}
			Engine.Awaken(new[] { copy });
			return copy;
		}

		private static GameObject Copy(GameObject original, GameObject parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(original.name, parent) { activeSelf = original.activeSelf };
			map[original] = copy;
			foreach (var c in original.components)
			{
				map[c] = c is Transform ? copy.transform : copy.AddComponent(c.GetType());
			}
			foreach (var child in original.children) Copy(child, copy, map);
			return copy;
		}
	}

	public class GameObject : Object
	{
		public string name;
		public bool activeSelf { get; internal set; } = true;
		internal bool kept, destroyed;
		internal readonly GameObject parent;
		internal readonly List<GameObject> children = new();
		internal readonly List<Component> components = new();

		public GameObject(string name, GameObject parent = null)
		{
			this.name = name;
			this.parent = parent;
			(parent?.children ?? Engine.roots).Add(this);
			// Every object gets a RectTransform here; Unity gives a plain Transform unless the
			// object is built for UI.
			AddComponent<RectTransform>();
		}

		public Transform transform => GetComponent<Transform>();
		internal bool dead => destroyed || parent != null && parent.dead;
		/// <summary>
		/// Only sets the flag: no OnEnable or OnDisable runs. Unity awakens a behaviour when its
		/// object first becomes active, but here Awake comes only from a scene load or Instantiate.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component { }

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
	}

	/// <summary>
	/// The engine's frame loop, for the start program.
	/// </summary>
	internal static class Engine
	{
		internal static readonly List<GameObject> roots = new();
		internal static readonly List<GameObject> doomed = new();
		private static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> routines = new();
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static string screen;

		internal static IEnumerable<GameObject> Visible(IEnumerable<GameObject> from) =>
			from.Where(g => g.activeSelf && !g.dead).SelectMany(g => Visible(g.children.ToList()).Prepend(g));

		internal static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> from) =>
			Visible(from).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

		internal static void Call(object target, string method)
		{
			try
			{
				target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}

		internal static void Awaken(IEnumerable<GameObject> from)
		{
			foreach (var b in Behaviours(from))
			{
				if (b.awoken || b.gameObject.dead) continue;
				b.awoken = true;
				Call(b, "Awake");
			}
		}

		internal static void Step(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine.MoveNext())
			{
				routines.Add((owner, routine, clock.Elapsed.TotalSeconds + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
			}
		}

		internal static void Frame()
		{
			SceneManager.LoadPending();
			foreach (var b in Behaviours(roots.ToList()))
			{
				if (b.gameObject.dead || !b.awoken) continue;
				if (!b.started)
				{
					b.started = true;
					Call(b, "Start");
				}
				if (!b.gameObject.dead) Call(b, "Update");
			}
			foreach (var r in routines.ToList())
			{
				if (r.at > clock.Elapsed.TotalSeconds && !r.owner.gameObject.dead) continue;
				routines.Remove(r);
				if (!r.owner.gameObject.dead) Step(r.owner, r.routine);
			}
			foreach (var g in doomed.ToList()) Kill(g);
			doomed.Clear();
			Render();
		}

		internal static void Kill(GameObject g)
		{
			if (!(g.parent?.children ?? roots).Remove(g)) return;
			g.destroyed = true;
			foreach (var child in g.children.ToList()) Kill(child);
			foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken)) Call(b, "OnDestroy");
		}

		private static void Render()
		{
			var sb = new StringBuilder("== " + SceneManager.GetActiveScene().name + "\n");
			foreach (var g in Visible(roots.ToList()))
			{
				foreach (var c in g.components)
				{
					sb.Append(c switch
					{
						TMP_Text t => t.text + "\n",
						InputField f => "[" + g.name + ": " + f.text + "]\n",
						Button b => "<" + g.name + ">" + (b.interactable ? "" : " (can't press)") + "\n",
						_ => ""
					});
				}
			}
			if (sb.ToString() == screen) return;
			screen = sb.ToString();
			Console.Write(screen + "==\n");
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public int buildIndex;
		public string name;
	}

	public static class SceneManager
	{
		internal static (string name, Action build)[] scenes;
		private static Scene active = new() { buildIndex = -1 };
		private static int? pending;

		public static int sceneCountInBuildSettings => scenes.Length;
		public static Scene GetActiveScene() => active;
		public static void LoadScene(int index) => pending = index;
		/// <summary>
		/// A name not in the list gives -1, which LoadPending drops without a word; Unity logs an
		/// error instead.
		/// </summary>
		public static void LoadScene(string name) => pending = Array.FindIndex(scenes, s => s.name == name);

		internal static void LoadPending()
		{
			if (pending is not int index || index < 0) return;
			pending = null;
			foreach (var g in Engine.roots.Where(g => !g.kept).ToList()) Engine.Kill(g);
			active = new Scene { buildIndex = index, name = scenes[index].name };
			scenes[index].build();
			Engine.Awaken(Engine.roots.ToList());
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEventBase
	{
		protected List<Delegate> calls = new();

		internal UnityEventBase Copy(Dictionary<object, object> map)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.calls = calls.Select(d => d.Target != null && map.TryGetValue(d.Target, out var t) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d).ToList();
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() => calls.ToList().ForEach(c => ((UnityAction)c)());
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
		public void Invoke(T0 arg0) => calls.ToList().ForEach(c => ((UnityAction<T0>)c)(arg0));
	}
}

namespace UnityEngine.UI
{
	public class Button : Component
	{
		public bool interactable = true;
		public UnityEvent onClick = new();
	}

	public class InputField : Component
	{
		[SerializeField] private string _text = "";
		public UnityEvent<string> onValueChanged = new();

		public string text
		{
			get => _text;
			set
			{
				if (_text == value) return;
				_text = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace TMPro
{
	/// <summary>
	/// Concrete here, so the start can add it directly; in TMPro, TMP_Text is abstract.
	/// </summary>
	public class TMP_Text : UnityEngine.Component
	{
		public string text;
	}
}

namespace Unity.Collections { }
namespace Unity.Collections.LowLevel.Unsafe { }

// Stand-in for the Unity engine, which is not on these machines: only the members that the project
// calls. Engine.RunFrame is the engine's frame loop, which the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject> ();
		static List<(MonoBehaviour owner, IEnumerator routine, float resumeTime)> routines = new List<(MonoBehaviour, IEnumerator, float)> ();
		static float time;

		// A new scene: the engine's state as at a process start, PlayerPrefs read again from its file.
		public static void Reset () {
			objects.Clear ();
			routines.Clear ();
			Application.openedUrls.Clear ();
			Application.hasQuit = false;
			PlayerPrefs.Load ();
		}

		// One frame: Awake then Start for behaviours not yet started, Update, coroutines, then
		// destroyed objects go.
		public static void RunFrame (float deltaTime) {
			Time.deltaTime = deltaTime;
			time += deltaTime;
			var fresh = Behaviours ().Where (b => !b.started).ToList ();
			foreach (var behaviour in fresh) {
				behaviour.started = true;
				Call (behaviour, "Awake");
			}
			foreach (var behaviour in fresh) {
				Call (behaviour, "Start");
			}
			foreach (var behaviour in Behaviours ().Where (b => b.started).ToList ()) {
				if (behaviour.gameObject.activeInHierarchy && !behaviour.gameObject.destroyed) {
					Call (behaviour, "Update");
				}
			}
			foreach (var routine in routines.ToList ()) {
				if (routine.owner != null && routine.owner.gameObject.destroyed) {
					routines.Remove (routine);
				} else if (time >= routine.resumeTime) {
					routines.Remove (routine);
					Step (routine.owner, routine.routine);
				}
			}
			objects.RemoveAll (o => o.destroyed);
			Input.inputString = string.Empty;
			Input.keysDown.Clear ();
		}

		static IEnumerable<MonoBehaviour> Behaviours () {
			return objects.ToList ().Where (o => o.activeInHierarchy).SelectMany (o => o.components.OfType<MonoBehaviour> ());
		}

		internal static void Call (MonoBehaviour behaviour, string method) {
			var info = behaviour.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (info != null) {
				info.Invoke (behaviour, null);
			}
		}

		// Runs a coroutine to its next yield: null waits a frame, WaitForSeconds that much game time.
		internal static void Step (MonoBehaviour owner, IEnumerator routine) {
			if (routine.MoveNext ()) {
				var wait = routine.Current as WaitForSeconds;
				routines.Add ((owner, routine, time + (wait == null ? 0 : wait.seconds)));
			}
		}
	}

	public class Object {
		class Prefab : Object {
			public Func<GameObject> build;
		}

		internal static Object LoadPrefab (Func<GameObject> build) {
			return new Prefab { build = build };
		}

		/// <summary>
		/// Only a prefab from Resources.Load can be cloned here; any other Object fails the cast,
		/// while Unity's Instantiate copies any object.
		/// </summary>
		public static Object Instantiate (Object original) {
			return ((Prefab) original).build ();
		}

		// The object and its children go at the end of the frame.
		public static void Destroy (Object obj) {
			// Any argument that is not a GameObject throws here, unlike Unity's Destroy, which
			// also removes a single component.
			var gameObject = (GameObject) obj;
			gameObject.destroyed = true;
			foreach (var child in gameObject.transform.children) {
				Destroy (child.gameObject);
			}
		}

		public static T FindObjectOfType<T> () where T : Object {
			return FindObjectsOfType<T> ().FirstOrDefault ();
		}

		public static T[] FindObjectsOfType<T> () where T : Object {
			return Engine.objects.Where (o => o.activeInHierarchy && !o.destroyed).SelectMany (o => o.components.OfType<T> ()).ToArray ();
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component> ();
		internal bool destroyed;
		bool active = true;
		public Transform transform;

		public GameObject () {
			transform = AddComponent<RectTransform> ();
			Engine.objects.Add (this);
		}

		public void SetActive (bool value) {
			// Only the flag changes; Unity would also call OnEnable or OnDisable on the object's
			// behaviours.
			active = value;
		}

		public bool activeSelf {
			get { return active; }
		}

		public bool activeInHierarchy {
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public T GetComponent<T> () {
			return components.OfType<T> ().FirstOrDefault ();
		}

		public T GetComponentInChildren<T> () {
			var own = GetComponent<T> ();
			return own != null ? own : transform.children.Select (c => c.gameObject.GetComponentInChildren<T> ()).FirstOrDefault (c => c != null);
		}

		public T AddComponent<T> () where T : Component, new() {
			return (T) AddComponent (typeof (T));
		}

		public Component AddComponent (Type type) {
			var component = (Component) Activator.CreateInstance (type);
			component.gameObject = this;
			components.Add (component);
			return component;
		}

		// Calls the method of that name on every behaviour of this object, private ones included.
		public void SendMessage (string methodName) {
			foreach (var behaviour in components.OfType<MonoBehaviour> ().ToList ()) {
				Engine.Call (behaviour, methodName);
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public T GetComponent<T> () {
			return gameObject.GetComponent<T> ();
		}
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3 (1, 1, 1);
		public Transform parent;
		internal List<Transform> children = new List<Transform> ();

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			// The value is stored as the local position without subtracting the parent's, unlike
			// Unity, which converts a world position.
			set { localPosition = value; }
		}

		public void SetParent (Transform newParent, bool worldPositionStays) {
			// worldPositionStays is ignored and the local position always kept, as Unity does only
			// for false; a null newParent throws here, while Unity detaches.
			if (parent != null) {
				parent.children.Remove (this);
			}
			parent = newParent;
			newParent.children.Add (this);
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta;
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void StartCoroutine (IEnumerator routine) {
			Engine.Step (this, routine);
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds (float seconds) {
			this.seconds = seconds;
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2 (float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) {
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}
	}

	public struct Color {
		public float r, g, b;

		public Color (float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
		}

		public static Color white {
			get { return new Color (1, 1, 1); }
		}
	}

	public static class Mathf {
		public static int Min (int a, int b) {
			return Math.Min (a, b);
		}

		public static float Min (float a, float b) {
			return Math.Min (a, b);
		}

		public static int FloorToInt (float f) {
			return (int) Math.Floor (f);
		}
	}

	public static class Random {
		static System.Random random = new System.Random ();

		public static int Range (int min, int max) {
			return random.Next (min, max);
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public static class Screen {
		public static int width = 1242;
		public static int height = 2208;
	}

	public static class Application {
		public static string identifier = "com.example.wordpuzzle";
		public static List<string> openedUrls = new List<string> ();
		public static bool hasQuit;

		public static void OpenURL (string url) {
			// Records the address instead of opening it.
			openedUrls.Add (url);
		}

		public static void Quit () {
			// Only sets hasQuit; Unity's Quit ends the player.
			hasQuit = true;
		}
	}

	public static class Debug {
		/// <summary>
		/// An empty body: messages are dropped, where Unity writes them to its log.
		/// </summary>
		public static void Log (object message) {
		}
	}

	public enum KeyCode {
		Escape
	}

	public static class Input {
		public static string inputString = string.Empty;
		public static List<KeyCode> keysDown = new List<KeyCode> ();

		public static bool GetKeyDown (KeyCode key) {
			return keysDown.Contains (key);
		}
	}

	// Kept in a plain file, a key and its value a line, at path, which the host or a test sets.
	public static class PlayerPrefs {
		public static string path;
		static Dictionary<string, string> values = new Dictionary<string, string> ();

		public static void Load () {
			values = File.Exists (path) ? File.ReadAllLines (path).Select (l => l.Split ('\t')).ToDictionary (p => p [0], p => p [1]) : new Dictionary<string, string> ();
		}

		public static int GetInt (string key, int defaultValue) {
			return values.ContainsKey (key) ? int.Parse (values [key]) : defaultValue;
		}

		public static void SetInt (string key, int value) {
			values [key] = value.ToString ();
		}

		public static string GetString (string key, string defaultValue) {
			return values.ContainsKey (key) ? values [key] : defaultValue;
		}

		public static void SetString (string key, string value) {
			values [key] = value;
		}

		public static void Save () {
			File.WriteAllLines (path, values.Select (p => p.Key + "\t" + p.Value));
		}
	}

	// Prefabs are registered by the host and built afresh by Instantiate; text assets (.txt) and
	// sounds (.wav) are read from the Resources folder beside the build.
	public static class Resources {
		public static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>> ();

		public static Object Load (string path) {
			if (prefabs.ContainsKey (path)) {
				return Object.LoadPrefab (prefabs [path]);
			}
			string file = Path.Combine (AppContext.BaseDirectory, "Resources", path);
			if (File.Exists (file + ".txt")) {
				return new TextAsset { text = File.ReadAllText (file + ".txt") };
			}
			if (File.Exists (file + ".wav")) {
				return new AudioClip { name = Path.GetFileName (path) };
			}
			return null;
		}
	}

	public class TextAsset : Object {
		public string text;
	}

	public class AudioClip : Object {
		public string name;
	}

	public class AudioSource : Component {
		public List<string> played = new List<string> ();

		public void PlayOneShot (AudioClip clip, float volumeScale) {
			// Records the clip's name instead of playing a sound; the volume is ignored.
			played.Add (clip.name);
		}
	}

	// A burst that lives one second unless it loops.
	public class ParticleSystem : MonoBehaviour {
		public float startSize;
		public bool loop = true;
		float age;

		void Update () {
			age += Time.deltaTime;
		}

		public bool IsAlive () {
			return loop || age < 1;
		}
	}
}

namespace UnityEngine.UI {

	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
		public bool raycastTarget = true;
		public float alpha = 1;
		int fades;

		// The alpha is reached once that much game time has passed; a later fade replaces it.
		public void CrossFadeAlpha (float alpha, float duration, bool ignoreTimeScale) {
			StartCoroutine (Fade (alpha, duration, ++fades));
		}

		IEnumerator Fade (float target, float duration, int fade) {
			if (duration > 0) {
				yield return new WaitForSeconds (duration);
			}
			if (fade == fades) {
				alpha = target;
			}
		}
	}

	public class Text : Graphic {
		public string text = string.Empty;
		public int fontSize;
	}

	public class Image : Graphic {
	}

	public class Button : MonoBehaviour {
		public bool interactable = true;
		public Action onClick;
	}
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
namespace ni.events {
public class AbstractEvent
{
}

/// <summary>
/// Hands each event to the listeners of its type.
/// </summary>
public class EventRouter
{
	private readonly Dictionary<Type, List<Action<AbstractEvent>>> myListeners = new Dictionary<Type, List<Action<AbstractEvent>>> ();

	public void addListener<T> (Action<T> listener) where T : AbstractEvent {
		List<Action<AbstractEvent>> listeners;
		if (!myListeners.TryGetValue (typeof (T), out listeners)) {
			listeners = new List<Action<AbstractEvent>> ();
			myListeners.Add (typeof (T), listeners);
		}
		listeners.Add (e => listener ((T)e));
	}

	public void fireEvent (AbstractEvent e) {
		List<Action<AbstractEvent>> listeners;
		if (myListeners.TryGetValue (e.GetType (), out listeners)) {
			foreach (Action<AbstractEvent> listener in listeners.ToArray ()) {
				listener (e);
			}
		}
	}
}}

namespace ni.utils.str {
/// <summary>
/// An interned string: there is one Str for each text, so Strs compare with ==.
/// </summary>
public class Str : IComparable
{
	private static readonly ConcurrentDictionary<string, Str> myStrs = new ConcurrentDictionary<string, Str> ();

	public readonly string String;

	private Str (string text) {
		String = text;
	}

	public static Str create (string text) {
		return myStrs.GetOrAdd (text, t => new Str (t));
	}

	public static bool isNullOrEmpty (Str str) {
		return (str == null) || (str.String.Length == 0);
	}

	public int CompareTo (object other) {
		return string.CompareOrdinal (String, ((Str)other).String);
	}

	public override string ToString () {
		return String;
	}
}}

namespace ni.utils.math {
public static class NIMathUtils
{
	public static float roundXdigits (float value, int digits) {
		return (float)Math.Round (value, digits);
	}
}}

namespace ni.serialization {
/// <summary>
/// A JSON object.
/// </summary>
public class JsonSerializer
{
	/// <summary>
	/// Where the game's text resources lie, as the saving side writes them.
	/// </summary>
	public const string RESOURCES_FOLDER = "Assets/Resources/Common/";

	private readonly JsonObject myObject;

	public JsonSerializer () : this (new JsonObject ()) {
	}

	private JsonSerializer (JsonObject jsonObject) {
		myObject = jsonObject;
	}

	public void add (string key, float value) {
		myObject[key] = value;
	}
	public void add (string key, int value) {
		myObject[key] = value;
	}
	public void add (string key, bool value) {
		myObject[key] = value;
	}
	public void add (string key, ni.utils.str.Str value) {
		myObject[key] = value.String;
	}

	public ni.utils.str.Str getStr (string key) {
		JsonNode node = myObject[key];
		return (node == null) ? null : ni.utils.str.Str.create (node.GetValue<string> ());
	}
	public float getFloat (string key, float defaultValue) {
		JsonNode node = myObject[key];
		return (node == null) ? defaultValue : (float)double.Parse (node.ToJsonString (), CultureInfo.InvariantCulture);
	}
	public int getInt (string key, int defaultValue) {
		return (int)getFloat (key, defaultValue);
	}
	public bool getBool (string key, bool defaultValue) {
		JsonNode node = myObject[key];
		return (node == null) ? defaultValue : node.GetValue<bool> ();
	}

	public Array addArray (string key) {
		JsonArray items = new JsonArray ();
		myObject[key] = items;
		return new Array (items);
	}
	public Array getArray (string key) {
		return new Array ((JsonArray)myObject[key]);
	}

	public string serialize () {
		return myObject.ToJsonString ();
	}

	/// <summary>
	/// The object in the text resource at path, or null when there is none. The flag's meaning is
	/// not told by its one caller, and it is not used.
	/// </summary>
	public static JsonSerializer createFromTextFile (ni.utils.str.Str path, bool flag) {
		string file = RESOURCES_FOLDER + path.String + ".txt";
		if (!File.Exists (file)) {
			return null;
		}
		return new JsonSerializer ((JsonObject)JsonNode.Parse (File.ReadAllText (file)));
	}

	public class Array
	{
		private readonly JsonArray myItems;

		public Array (JsonArray items) {
			myItems = items;
		}

		public int size () {
			return myItems.Count;
		}
		public JsonSerializer getItem (int i) {
			return new JsonSerializer ((JsonObject)myItems[i]);
		}
		public JsonSerializer addItem () {
			JsonObject item = new JsonObject ();
			myItems.Add (item);
			return new JsonSerializer (item);
		}
	}
}}

namespace Transforms {
/// <summary>
/// A config file of the game's, written as text.
/// </summary>
public class TransformConfigFile
{
	private readonly string myPath;

	public TransformConfigFile (string path) {
		myPath = path;
	}

	public void a (string text) {
		Directory.CreateDirectory (Path.GetDirectoryName (myPath));
		File.WriteAllText (myPath, text);
	}
}}

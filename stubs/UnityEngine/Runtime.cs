// Stand-in for the Unity engine: time, screen, input, application, log, PlayerPrefs, Resources and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 720 by 1280 in this stub, unlike Unity, which reports the real screen size.
		/// </summary>
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public enum KeyCode
	{
		Escape = 27,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static Touch[] touches_ = new Touch[0];
		internal static List<KeyCode> keysDown_ = new List<KeyCode>();

		public static int touchCount { get { return touches_.Length; } }

		public static Touch GetTouch(int _index)
		{
			return touches_[_index];
		}

		public static bool GetKeyDown(KeyCode _key)
		{
			return keysDown_.Contains(_key);
		}
	}

	public static class Application
	{
		static string persistentDataPath_;

		public static int targetFrameRate { get; set; }

		/// <summary>
		/// Where PlayerPrefs and saved files live; the environment variable UNITY_PERSISTENT_DATA_PATH or a
		/// folder beside the program, unless the host sets another.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentDataPath_ == null)
				{
					persistentDataPath_ = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
				}
				Directory.CreateDirectory(persistentDataPath_);
				return persistentDataPath_;
			}
			internal set
			{
				persistentDataPath_ = value;
				PlayerPrefs.values_ = null;
			}
		}

		public static void Quit()
		{
			// Only sets a flag for the host to read, unlike Unity, where Quit closes the running
			// player.
			EngineHost.quitRequested_ = true;
		}

		public static void OpenURL(string _url)
		{
			// Only logs the URL, unlike Unity, which opens it in the system's browser.
			Debug.Log("Application.OpenURL " + _url);
		}
	}

	public static class Debug
	{
		public static void Log(object _message)
		{
			string line = _message == null ? "Null" : _message.ToString();
			EngineHost.log_.Add(line);
			Console.WriteLine(line);
		}
	}

	/// <summary>
	/// Kept in a JSON file under Application.persistentDataPath, written at each change.
	/// </summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, JsonElement> values_;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values_ == null)
				{
					values_ = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
				}
				return values_;
			}
		}

		static void Set(string _key, object _value)
		{
			Values[_key] = JsonSerializer.SerializeToElement(_value);
			Save();
		}

		public static void SetInt(string _key, int _value) { Set(_key, _value); }
		public static void SetString(string _key, string _value) { Set(_key, _value); }

		public static int GetInt(string _key, int _defaultValue = 0)
		{
			JsonElement value;
			return Values.TryGetValue(_key, out value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : _defaultValue;
		}

		public static string GetString(string _key, string _defaultValue = "")
		{
			JsonElement value;
			return Values.TryGetValue(_key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : _defaultValue;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>
		/// Reads Resources/&lt;name&gt;.* beside the program as a TextAsset; null when there is none.
		/// </summary>
		public static Object Load(string _path, Type _systemTypeInstance)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(_path));
			if (!Directory.Exists(folder))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(folder, Path.GetFileName(_path) + ".*"))
			{
				return new TextAsset { name = _path, text = File.ReadAllText(file) };
			}
			return null;
		}
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields_ = new List<KeyValuePair<string, string>>();

		public void AddField(string _fieldName, string _value)
		{
			fields_.Add(new KeyValuePair<string, string>(_fieldName, _value));
		}

		public void AddField(string _fieldName, int _i)
		{
			AddField(_fieldName, _i.ToString());
		}
	}

	/// <summary>
	/// A real HTTP request (POST with a form). The environment variable UNITY_WWW_REDIRECT (default
	/// http://127.0.0.1:8765) replaces every request's scheme, host and port, so requests reach this machine.
	/// </summary>
	public class WWW
	{
		static readonly HttpClient client_ = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task task_;

		public string text { get; private set; }
		public string error { get; private set; }
		readonly string url_;
		public bool isDone { get { return task_.IsCompleted; } }

		public WWW(string _url, WWWForm _form)
		{
			UriBuilder target = new UriBuilder(Environment.GetEnvironmentVariable("UNITY_WWW_REDIRECT") ?? "http://127.0.0.1:8765");
			Uri requested = new Uri(_url);
			target.Path = requested.AbsolutePath;
			target.Query = requested.Query.TrimStart('?');
			url_ = target.Uri.ToString();
			task_ = Request(_form);
		}

		async Task Request(WWWForm _form)
		{
			try
			{
				HttpResponseMessage response = _form == null ? await client_.GetAsync(url_) : await client_.PostAsync(url_, new FormUrlEncodedContent(_form.fields_));
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception exception)
			{
				text = string.Empty;
				error = exception.Message;
			}
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// The platform: Application, Screen, SleepTimeout, Time (simulated), SystemInfo, Debug (console),
// PlayerPrefs (one file), Resources (files under dataPath/Resources) and WWW (real HTTP GET).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;

		// Both default to the current directory; the start program may set them (after Engine.Reset).
		public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
		public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();

		// Stand-in extra: set by Quit; the start program ends when it sees it.
		public static bool quitRequested;

		public static void Quit()
		{
			Console.Out.WriteLine("Application.Quit");
			quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("OpenURL: " + url);
		}

		internal static void Reset()
		{
			targetFrameRate = -1;
			dataPath = Directory.GetCurrentDirectory();
			persistentDataPath = Directory.GetCurrentDirectory();
			quitRequested = false;
		}
	}

	public static class Screen
	{
		// Settable by the start program.
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		internal static void Reset()
		{
			width = 640;
			height = 1136;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	// Simulated time: 60 frames a second, fixed steps of 0.02 s.
	public static class Time
	{
		public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : 1f / 60f; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float realtimeSinceStartup { get { return (float)Engine.Now; } }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return "Linux"; } }
		public static string deviceModel { get { return "PC"; } }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message == null ? "Null" : message.ToString());
		}

		public static void LogError(object message)
		{
			Console.Out.WriteLine("ERROR: " + (message == null ? "Null" : message.ToString()));
		}
	}

	// Kept in Application.persistentDataPath/playerprefs.txt, one "key<TAB>type<TAB>value" a line
	// (type i or s; backslash, tab and line breaks escaped). Loaded on first use after Engine.Reset;
	// Save writes the file.
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.txt";
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					Load();
				return values;
			}
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = value; }

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value) { Values[key] = value; }

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var pair in Values.OrderBy(p => p.Key, StringComparer.Ordinal))
			{
				string type = pair.Value is int ? "i" : "s";
				string value = pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
				sb.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(Escape(value)).Append('\n');
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, sb.ToString());
		}

		static void Load()
		{
			values = new Dictionary<string, object>();
			if (!File.Exists(FilePath))
				return;
			foreach (string line in File.ReadAllLines(FilePath))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string value = Unescape(parts[2]);
				values[Unescape(parts[0])] = parts[1] == "i" ? int.Parse(value, CultureInfo.InvariantCulture) : (object)value;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		internal static void Reset() { values = null; }
	}

	public class TextAsset : Object
	{
		internal TextAsset(byte[] bytes) { this.bytes = bytes; }

		public byte[] bytes { get; }
	}

	public static class Resources
	{
		// A TextAsset with the bytes of dataPath/Resources/<path>.bytes, or null when there is no such file.
		public static Object Load(string path)
		{
			string file = Application.dataPath + "/Resources/" + path + ".bytes";
			if (!File.Exists(file))
				return null;
			return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
	}

	// A real HTTP GET through one shared HttpClient (the default handler honours http_proxy; 10 s timeout).
	// error and text wait for the answer; a coroutine that yields a WWW resumes once it has come.
	public class WWW
	{
		readonly Task request;
		string error_;
		string text_ = "";

		public WWW(string url)
		{
			request = Task.Run(() => Fetch(url));
		}

		async Task Fetch(string url)
		{
			try
			{
				// A client per request, so the proxy in force (http_proxy, or HttpClient.DefaultProxy)
				// is the one used.
				using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
				using (HttpResponseMessage response = await client.GetAsync(url))
				{
					text_ = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode)
						error_ = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error_ = e.Message;
			}
		}

		public bool isDone { get { return request.IsCompleted; } }

		public string error
		{
			get
			{
				Wait();
				return error_;
			}
		}

		public string text
		{
			get
			{
				Wait();
				return text_;
			}
		}

		internal void Wait() { request.Wait(); }
	}
}

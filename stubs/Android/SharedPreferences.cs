// Stand-in of the Android host: only the shared-preferences calls that UserPreferences makes, and
// the application's Context. One in-memory store per Context; committed values are seen by later
// calls with the same Context.
using System.Collections.Generic;

namespace Android.Content
{
	public class Context
	{
		internal readonly Dictionary<string, object> Store = new Dictionary<string, object>();
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		bool Commit();
	}

	class SharedPreferences : ISharedPreferences
	{
		readonly Dictionary<string, object> store;

		public SharedPreferences(Dictionary<string, object> store)
		{
			this.store = store;
		}

		public string GetString(string key, string defValue)
		{
			// Here a stored value of the wrong type gives defValue, in GetBoolean too; Android
			// throws ClassCastException instead.
			lock (store)
				return store.TryGetValue(key, out var v) && v is string s ? s : defValue;
		}

		public bool GetBoolean(string key, bool defValue)
		{
			lock (store)
				return store.TryGetValue(key, out var v) && v is bool b ? b : defValue;
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(store);
		}

		class Editor : ISharedPreferencesEditor
		{
			readonly Dictionary<string, object> store;
			readonly Dictionary<string, object> pending = new Dictionary<string, object>();

			public Editor(Dictionary<string, object> store)
			{
				this.store = store;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				pending[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value)
			{
				pending[key] = value;
				return this;
			}

			public bool Commit()
			{
				lock (store)
					foreach (var p in pending)
						store[p.Key] = p.Value;
				// Always true, and nothing reaches storage; Android's Commit writes the
				// preferences to disk and returns false if that fails.
				return true;
			}
		}
	}
}

namespace Android.Preferences
{
	using Android.Content;

	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return new SharedPreferences(context.Store);
		}
	}
}

namespace Android.App
{
	using Android.Content;

	public class Application
	{
		/// <summary>The context of the running application, one per process.</summary>
		public static Context Context { get; } = new Context();
	}
}

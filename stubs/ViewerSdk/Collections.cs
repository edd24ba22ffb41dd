// Stand-in for the viewer SDK's collections and constants, written from the add-in's calls.
namespace renvalio.mapping3d.sdk.viewer
{
	using System;
	using System.Collections.Generic;

	public static class Collections
	{
		public static readonly Type TYPE_OBJECT = typeof(object);
	}

	public static class Constants
	{
		public const string STARTUP_APP_STATE = "startup.appState";
		public const string STARTUP_CRS = "startup.crs";
		public const string LOGIN_HOST = "login.host";
		public const string CRS_WGS84 = "4326";
	}

	// A list made with the type token of its items
	public class AList<T>
	{
		private readonly List<T> items = new List<T>();

		public AList(Type type)
		{
		}

		public void add(T item)
		{
			items.Add(item);
		}

		public T get(int index)
		{
			return items[index];
		}

		public int size()
		{
			return items.Count;
		}

		public T[] toArray()
		{
			return items.ToArray();
		}
	}

	public class AMap<T>
	{
		private readonly Dictionary<string, T> items = new Dictionary<string, T>();

		public AMap(Type type)
		{
		}

		public void set(string key, T value)
		{
			items[key] = value;
		}

		// Gives the default value for a key that was never set
		public T get(string key)
		{
			T value;
			items.TryGetValue(key, out value);
			return value;
		}
	}
}

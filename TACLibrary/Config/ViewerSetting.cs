using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace TACLibrary.Config
{
	/// <summary>
	/// Hierarchical settings of a result view: typed values by key and named sub-configs, kept in
	/// separate name spaces. Values are stored as invariant-culture text through the type's
	/// <see cref="TypeConverter"/>; <see cref="TACResult.Save"/> writes them into the result.
	/// </summary>
	public class ViewerSetting
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
		private readonly Dictionary<string, ViewerSetting> _subConfigs = new Dictionary<string, ViewerSetting>();

		/// <summary>The stored value, or <paramref name="defaultValue"/> when there is none or it does not convert.</summary>
		public T Get<T>(string key, T defaultValue = default(T))
		{
			T value;
			return Get(key, out value) ? value : defaultValue;
		}

		/// <summary>Returns false when the key has no value that converts to T.</summary>
		public bool Get<T>(string key, out T value)
		{
			value = default(T);
			string text;
			lock (_values)
			{
				if (!_values.TryGetValue(key, out text))
				{
					return false;
				}
			}
			try
			{
				value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>Stores the value; null removes the key.</summary>
		public void Set<T>(string key, T value)
		{
			lock (_values)
			{
				if (value == null)
				{
					_values.Remove(key);
				}
				else
				{
					_values[key] = TypeDescriptor.GetConverter(typeof(T)).ConvertToString(null, CultureInfo.InvariantCulture, value);
				}
			}
		}

		public void Remove(string key)
		{
			lock (_values)
			{
				_values.Remove(key);
			}
		}

		/// <summary>The named sub-config, created empty when missing.</summary>
		public ViewerSetting GetSubConfig(string name)
		{
			lock (_subConfigs)
			{
				ViewerSetting sub;
				if (!_subConfigs.TryGetValue(name, out sub))
				{
					sub = new ViewerSetting();
					_subConfigs.Add(name, sub);
				}
				return sub;
			}
		}

		public void RemoveSubConfig(string name)
		{
			lock (_subConfigs)
			{
				_subConfigs.Remove(name);
			}
		}

		/// <summary>
		/// Fills <paramref name="element"/> with &lt;Value key="…"&gt;text&lt;/Value&gt; and
		/// &lt;SubConfig name="…"&gt; elements, the latter holding the same content recursively.
		/// </summary>
		internal XElement WriteXml(XElement element)
		{
			lock (_values)
			{
				element.Add(_values.Select(v => new XElement("Value", new XAttribute("key", v.Key), v.Value)));
			}
			lock (_subConfigs)
			{
				element.Add(_subConfigs.Select(s => s.Value.WriteXml(new XElement("SubConfig", new XAttribute("name", s.Key)))));
			}
			return element;
		}

		internal static ViewerSetting FromXml(XElement element)
		{
			var setting = new ViewerSetting();
			foreach (var value in element.Elements("Value"))
			{
				setting._values[(string)value.Attribute("key")] = value.Value;
			}
			foreach (var sub in element.Elements("SubConfig"))
			{
				setting._subConfigs[(string)sub.Attribute("name")] = FromXml(sub);
			}
			return setting;
		}
	}
}

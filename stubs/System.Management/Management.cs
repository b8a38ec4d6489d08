// Stand-in for WMI (System.Management), which is not on these machines: it answers from the text
// file that the environment variable WMI_DATA names, one instance a line, first the class path or
// query text that it answers, then name=value pairs, all separated by '|'. No variable, no file or
// no matching line: no instances. Only the members that HardwareFingerprinting calls are here.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
	public class ManagementClass
	{
		private readonly string path;

		public ManagementClass(string path)
		{
			this.path = path;
		}

		public ManagementObjectCollection GetInstances()
		{
			return new ManagementObjectCollection(this.path);
		}
	}

	public class ManagementObjectSearcher
	{
		private readonly string query;

		public ManagementObjectSearcher(string query)
		{
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			return new ManagementObjectCollection(this.query);
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> instances = new List<ManagementObject>();

		internal ManagementObjectCollection(string source)
		{
			string file = Environment.GetEnvironmentVariable("WMI_DATA");
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(file))
			{
				string[] fields = line.Split('|');
				if (fields[0] == source)
				{
					this.instances.Add(new ManagementObject(fields));
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.instances.GetEnumerator();
		}
	}

	public class ManagementObject
	{
		private readonly PropertyDataCollection properties = new PropertyDataCollection();

		internal ManagementObject(string[] fields)
		{
			for (int i = 1; i < fields.Length; i++)
			{
				int equals = fields[i].IndexOf('=');
				if (equals > 0)
				{
					this.properties.Add(fields[i].Substring(0, equals), fields[i].Substring(equals + 1));
				}
			}
		}

		public object this[string name]
		{
			get
			{
				PropertyData data = this.properties[name];
				return data == null ? null : data.Value;
			}
		}

		public PropertyDataCollection Properties
		{
			get { return this.properties; }
		}
	}

	public class PropertyDataCollection
	{
		private readonly Dictionary<string, PropertyData> byName = new Dictionary<string, PropertyData>();

		internal void Add(string name, string value)
		{
			this.byName[name] = new PropertyData(value);
		}

		public PropertyData this[string name]
		{
			get
			{
				PropertyData data;
				return this.byName.TryGetValue(name, out data) ? data : null;
			}
		}
	}

	public class PropertyData
	{
		internal PropertyData(object value)
		{
			this.Value = value;
		}

		public object Value { get; }
	}
}

// Stand-in for Windows.Storage, the app data store of Windows: nested containers of typed values. Like the real
// store it keeps every write at once, in one file per program in the user's local application data folder, and
// a value read back after a restart has the type it was written with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
        Existing
    }

    public sealed class ApplicationData
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Process.GetCurrentProcess().ProcessName, "LocalSettings.xml");

        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; }

        private ApplicationData()
        {
            LocalSettings = new ApplicationDataContainer(Save);
            if (File.Exists(FilePath))
            {
                LocalSettings.Load(XElement.Load(FilePath));
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            LocalSettings.ToXml("").Save(FilePath);
        }
    }

    public sealed class ApplicationDataContainer
    {
        private readonly Action _save;
        private readonly Dictionary<string, ApplicationDataContainer> _containers = new Dictionary<string, ApplicationDataContainer>();

        internal ApplicationDataContainer(Action save)
        {
            _save = save;
            Values = new ApplicationDataContainerSettings(save);
        }

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers => _containers;

        public ApplicationDataContainerSettings Values { get; }

        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            if (!_containers.TryGetValue(name, out var container))
            {
                if (disposition == ApplicationDataCreateDisposition.Existing)
                {
                    throw new InvalidOperationException($"The container {name} does not exist.");
                }
                container = _containers[name] = new ApplicationDataContainer(_save);
                _save();
            }
            return container;
        }

        public void DeleteContainer(string name)
        {
            _containers.Remove(name);
            _save();
        }

        internal XElement ToXml(string name)
        {
            return new XElement("container", new XAttribute("name", name),
                Values.Select(v => Encode(v.Key, v.Value)),
                _containers.Select(c => c.Value.ToXml(c.Key)));
        }

        internal void Load(XElement xml)
        {
            foreach (var value in xml.Elements().Where(e => e.Name != "container"))
            {
                Values.Set((string)value.Attribute("key"), Decode(value));
            }
            foreach (var child in xml.Elements("container"))
            {
                (_containers[(string)child.Attribute("name")] = new ApplicationDataContainer(_save)).Load(child);
            }
        }

        private static XElement Encode(string key, object value)
        {
            return value is ApplicationDataCompositeValue composite
                ? new XElement("composite", new XAttribute("key", key), composite.Select(v => Encode(v.Key, v.Value)))
                : new XElement("value", new XAttribute("key", key), new XAttribute("type", value.GetType().FullName),
                    Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static object Decode(XElement xml)
        {
            if (xml.Name == "composite")
            {
                var composite = new ApplicationDataCompositeValue();
                foreach (var value in xml.Elements())
                {
                    composite.Add((string)value.Attribute("key"), Decode(value));
                }
                return composite;
            }
            var type = Type.GetType((string)xml.Attribute("type"));
            return type == typeof(Guid) ? Guid.Parse(xml.Value) : Convert.ChangeType(xml.Value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The values of one container; each change is kept at once.
    /// </summary>
    public sealed class ApplicationDataContainerSettings : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Action _save;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ApplicationDataContainerSettings(Action save)
        {
            _save = save;
        }

        public object this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set
            {
                // Any value is accepted here without a size or type check, unlike Windows, which
                // rejects a setting larger than 8 KB or a value whose type is not a Windows
                // Runtime base type.
                _values[key] = value;
                _save();
            }
        }

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public bool Remove(string key)
        {
            var removed = _values.Remove(key);
            _save();
            return removed;
        }

        internal void Set(string key, object value) => _values[key] = value;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Values stored together under one key.
    /// </summary>
    public sealed class ApplicationDataCompositeValue : Dictionary<string, object>
    {
    }
}

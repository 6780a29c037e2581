// Stand-in for the host's settings: an in-memory section, and the attributes through which
// SettingsPropertiesHelper reads and writes an object's public properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sylano.Math3D;

namespace Sylano.VSN.Infra.Interfaces
{
    public interface ISettingsSection
    {
        T GetValue<T>(string key, T defaultValue);
        void SetValue<T>(string key, T value);
        Vector2 GetVector2(string key, Vector2 defaultValue);
        Vector3 GetVector3(string key, Vector3 defaultValue);
        Matrix4 GetMatrix4(string key, Matrix4 defaultValue);
        void SetVector2(string key, Vector2 value);
        void SetVector3(string key, Vector3 value);
        void SetMatrix4(string key, Matrix4 value);
    }

    /// <summary>A section held in memory; a missing key gives the default.</summary>
    public class SettingsSection : ISettingsSection
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public T GetValue<T>(string key, T defaultValue) => Values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        public void SetValue<T>(string key, T value) => Values[key] = value;
        public Vector2 GetVector2(string key, Vector2 defaultValue) => GetValue(key, defaultValue);
        public Vector3 GetVector3(string key, Vector3 defaultValue) => GetValue(key, defaultValue);
        public Matrix4 GetMatrix4(string key, Matrix4 defaultValue) => GetValue(key, defaultValue);
        public void SetVector2(string key, Vector2 value) => SetValue(key, value);
        public void SetVector3(string key, Vector3 value) => SetValue(key, value);
        public void SetMatrix4(string key, Matrix4 value) => SetValue(key, value);
    }
}

namespace Sylano.VSN.Infra.Service
{
    using Sylano.VSN.Infra.Interfaces;

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class SettingsPropertyAttribute : Attribute
    {
        protected SettingsPropertyAttribute(string name, object defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }
        public object DefaultValue { get; }

        internal virtual object Read(ISettingsSection section) => section.GetValue(Name, DefaultValue);
        internal virtual void Write(ISettingsSection section, object value) => section.SetValue(Name, value);
    }

    public class SettingsStringPropertyAttribute : SettingsPropertyAttribute
    {
        public SettingsStringPropertyAttribute(string name, string defaultValue) : base(name, defaultValue) { }
    }

    public class SettingsFloatPropertyAttribute : SettingsPropertyAttribute
    {
        public SettingsFloatPropertyAttribute(string name, float defaultValue) : base(name, defaultValue) { }
    }

    public class SettingsBoolPropertyAttribute : SettingsPropertyAttribute
    {
        public SettingsBoolPropertyAttribute(string name, bool defaultValue) : base(name, defaultValue) { }
    }

    public class SettingsVector3PropertyAttribute : SettingsPropertyAttribute
    {
        public SettingsVector3PropertyAttribute(string name, float x, float y, float z) : base(name, new Vector3(x, y, z)) { }

        internal override object Read(ISettingsSection section) => section.GetVector3(Name, (Vector3)DefaultValue);
        internal override void Write(ISettingsSection section, object value) => section.SetVector3(Name, (Vector3)value);
    }

    public static class SettingsPropertiesHelper
    {
        /// <summary>Sets every attributed public property from the section, or to its default.</summary>
        public static void SettingsToObject(this ISettingsSection section, object target)
        {
            foreach (var (property, attribute) in Attributed(target))
                property.SetValue(target, attribute.Read(section));
        }

        /// <summary>Writes every attributed public property to the section.</summary>
        public static void ObjectToSettings(this object source, ISettingsSection section)
        {
            foreach (var (property, attribute) in Attributed(source))
                attribute.Write(section, property.GetValue(source));
        }

        private static IEnumerable<(PropertyInfo, SettingsPropertyAttribute)> Attributed(object target)
        {
            return from property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                   let attribute = property.GetCustomAttribute<SettingsPropertyAttribute>()
                   where attribute != null
                   select (property, attribute);
        }
    }
}

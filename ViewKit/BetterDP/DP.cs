using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace BetterDP
{
    /// <summary>
    /// Marks a public instance property that DP.InitializeProperties registers as a dependency
    /// property of the declaring type, under the property's own name and type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DPAttribute : Attribute
    {
    }

    public static class DP
    {
        private static readonly ConcurrentDictionary<(Type, string), DependencyProperty> Properties = new ConcurrentDictionary<(Type, string), DependencyProperty>();
        private static readonly object RegistrationLock = new object();

        /// <summary>
        /// Registers one dependency property per [DP] property declared by owner. Properties without
        /// [DP] are skipped, and a name already registered on owner (by hand or by an earlier call)
        /// is looked up instead, so the call can be repeated.
        /// </summary>
        public static void InitializeProperties(Type owner)
        {
            lock (RegistrationLock)
            {
                foreach (var property in owner.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (property.GetCustomAttribute<DPAttribute>() == null || Properties.ContainsKey((owner, property.Name)))
                        continue;
                    var defaultValue = property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
                    DependencyProperty dependencyProperty;
                    try
                    {
                        dependencyProperty = DependencyProperty.Register(property.Name, property.PropertyType, owner, new FrameworkPropertyMetadata(defaultValue));
                    }
                    catch (ArgumentException)
                    {
                        dependencyProperty = DependencyPropertyDescriptor.FromName(property.Name, owner, owner)?.DependencyProperty;
                    }
                    if (dependencyProperty != null)
                        Properties[(owner, property.Name)] = dependencyProperty;
                }
            }
        }

        /// <summary>
        /// Registers the [DP] properties of the object's type and of each of its base types.
        /// </summary>
        public static void InitializeProperties(this DependencyObject dependencyObject)
        {
            for (var type = dependencyObject.GetType(); type != null && type != typeof(DependencyObject); type = type.BaseType)
                InitializeProperties(type);
        }

        /// <summary>
        /// The dependency property registered for name on the object's type or the nearest base
        /// type that declares it. A type not yet initialized is initialized here.
        /// </summary>
        public static DependencyProperty Property(DependencyObject dependencyObject, string name)
        {
            for (var attempt = 0; attempt < 2; attempt++)
            {
                for (var type = dependencyObject.GetType(); type != null; type = type.BaseType)
                    if (Properties.TryGetValue((type, name), out var dependencyProperty))
                        return dependencyProperty;
                dependencyObject.InitializeProperties();
            }
            throw new InvalidOperationException($"{name} is not a [DP] property of {dependencyObject.GetType()}");
        }

        public static T Get<T>(DependencyObject dependencyObject, string name) => (T)dependencyObject.GetValue(Property(dependencyObject, name));

        public static void Set<T>(DependencyObject dependencyObject, T value, string name) => dependencyObject.SetValue(Property(dependencyObject, name), value);
    }
}

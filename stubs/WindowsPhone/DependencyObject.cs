// Stand-in for Silverlight's dependency-property system (System.Windows.DependencyObject/DependencyProperty).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public partial class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed partial class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed partial class DependencyProperty
    {
        // owner type + name -> property, for the XAML loader
        static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }
        // the value comes from the parent element when not set here (DataContext)
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
            lock (registry) registry[(ownerType, name)] = dp;
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            var dp = Register(name, propertyType, ownerType, defaultMetadata);
            dp.IsAttached = true;
            return dp;
        }

        /// <summary>The property named so on the type or its bases (null when none).</summary>
        internal static DependencyProperty Lookup(Type ownerType, string name)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                    if (registry.TryGetValue((t, name), out var dp)) return dp;
            }
            return null;
        }

        internal object DefaultValue
        {
            get
            {
                object v = Metadata == null ? null : Metadata.DefaultValue;
                if (v == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                    v = Activator.CreateInstance(PropertyType);
                return v;
            }
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public partial class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// Every object gets the one fixed Dispatcher.UI in this stub, whereas Silverlight gives
        /// each object the dispatcher of the thread that created it.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get { return System.Windows.Threading.Dispatcher.UI; } }

        /// <summary>
        /// Reads run on any thread here with no check, whereas Silverlight throws
        /// UnauthorizedAccessException for an invalid cross-thread access when a DependencyObject
        /// is used off its own thread.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (values.TryGetValue(dp, out v)) return v;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        /// <summary>
        /// Stores any value without checking it against the property's type or the calling thread,
        /// whereas Silverlight throws ArgumentException for a value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value)) Changed(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            values.Remove(dp);
            object now = GetValue(dp);
            if (!Equals(old, now)) Changed(dp, old, now);
        }

        /// <summary>Whether the property has a value set here (rather than its default or inherited one).</summary>
        internal bool HasLocalValue(DependencyProperty dp) { return values.ContainsKey(dp); }

        void Changed(DependencyProperty dp, object old, object now)
        {
            var e = new DependencyPropertyChangedEventArgs(dp, old, now);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, e);
            OnValueChanged(e);
            if (ValueChanged != null) ValueChanged(e);
        }

        /// <summary>Raised after any property of this object changed (template bindings follow their control here).</summary>
        internal Action<DependencyPropertyChangedEventArgs> ValueChanged;

        /// <summary>After any property of this object changed (bindings and inheritance hook in here).</summary>
        internal virtual void OnValueChanged(DependencyPropertyChangedEventArgs e) { }

        internal virtual DependencyObject InheritanceParent { get { return null; } }
    }
}

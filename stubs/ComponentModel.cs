// Stand-in for the ElreVia IDE: its component model. It holds the components of the host and of the
// loaded plug-ins, found by their [TypeGuid], and fills dependency bags by their Inject attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.ComponentModel
{
    public class ComponentModel
    {
        /// <summary>The component model of the running host; the host replaces it when it starts.</summary>
        public static ComponentModel Singleton { get; set; }

        private readonly List<Type> m_types = new List<Type>();
        private readonly Dictionary<Type, object> m_shared = new Dictionary<Type, object>();
        private readonly IProfileInformation m_profile;

        public ComponentModel(IProfileInformation profile)
        {
            m_profile = profile;
        }

        /// <summary>Registers every class of the assembly that has a [TypeGuid].</summary>
        public void Register(Assembly assembly)
        {
            m_types.AddRange(assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<TypeGuidAttribute>() != null));
        }

        public static Guid TypeGuidOf(Type type) => type.GetCustomAttribute<TypeGuidAttribute>().Guid;

        /// <summary>The component types that implement or derive from the given type, in registration order.</summary>
        public IEnumerable<Type> TypesOf(Type type) => m_types.Where(type.IsAssignableFrom);

        public Type TypeByGuid(Guid typeGuid) => m_types.FirstOrDefault(t => TypeGuidOf(t) == typeGuid);

        /// <summary>The one shared instance of a component type, made on first use.</summary>
        public object Shared(Type type)
        {
            if (type == null)
                return null;
            lock (m_shared)
            {
                if (!m_shared.TryGetValue(type, out object instance))
                    m_shared[type] = instance = Activator.CreateInstance(type);
                return instance;
            }
        }

        public T Get<T>() => (T)Shared(TypesOf(typeof(T)).FirstOrDefault());

        public IEnumerable<T> GetAll<T>() => TypesOf(typeof(T)).Select(t => (T)Shared(t)).ToList();

        /// <summary>A new instance of the component with that type guid, or null.</summary>
        public object Create(Guid typeGuid)
        {
            Type type = TypeByGuid(typeGuid);
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>
        /// Sets each property that carries an Inject attribute. The providers look the component up on
        /// every access, so they serve whatever host runs at that time.
        /// </summary>
        public void InjectDependencies(object target, Type type)
        {
            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = null;
                Type[] args = prop.PropertyType.IsGenericType ? prop.PropertyType.GetGenericArguments() : null;
                if (prop.GetCustomAttribute<InjectActiveProfileAttribute>() != null)
                    value = m_profile;
                else if (prop.GetCustomAttribute<InjectSingleInstanceAttribute>() != null)
                    value = Activator.CreateInstance(typeof(SharedByInterface<>).MakeGenericType(args));
                else if (prop.GetCustomAttribute<InjectSpecificInstanceAttribute>() is InjectSpecificInstanceAttribute specific)
                    value = Activator.CreateInstance((specific.Shared ? typeof(SharedByGuid<>) : typeof(NewByGuid<>)).MakeGenericType(args), specific.TypeGuid);
                else if (prop.GetCustomAttribute<InjectMultipleInstancesAttribute>() != null)
                    value = Activator.CreateInstance(typeof(SharedMultiple<>).MakeGenericType(args));
                if (value != null)
                    prop.GetSetMethod(true).Invoke(target, new[] { value });
            }
            (target as IDependencyInjectable)?.InjectionComplete();
        }

        private class SharedByInterface<T> : ISharedSingleInstanceProvider<T>
        {
            public T Value => Singleton.Get<T>();
        }

        private class SharedByGuid<T> : ISharedSingleInstanceProvider<T>
        {
            private readonly Guid m_typeGuid;
            public SharedByGuid(Guid typeGuid) { m_typeGuid = typeGuid; }
            public T Value => (T)Singleton.Shared(Singleton.TypeByGuid(m_typeGuid));
        }

        private class NewByGuid<T> : ISingleInstanceProvider<T>
        {
            public NewByGuid(Guid typeGuid) { TypeGuid = typeGuid; }
            public Guid TypeGuid { get; }
            public T Create() => (T)Singleton.Create(TypeGuid);
        }

        private class SharedMultiple<T> : ISharedMultipleInstancesProvider<T>
        {
            public IEnumerable<T> Value => Singleton.GetAll<T>();
        }
    }
}

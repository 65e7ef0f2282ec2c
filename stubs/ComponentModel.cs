// Stand-in for the host IDE: its component model. It loads the components beside the host,
// registers them with the host's services, and fills the Inject* properties of a component.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core.ComponentModel
{
    /// <summary>
    /// The registry of the host's services and components. A provider that it injects asks the
    /// registry at each call, so it answers with what is registered at that time.
    /// </summary>
    public class ComponentModel
    {
        private readonly List<object> _instances = new List<object>();

        public static ComponentModel Singleton { get; } = new ComponentModel();

        /// <summary>
        /// The host's main window, or null without one.
        /// </summary>
        public IWinFormWrapper FrameForm { get; set; }

        public string ProfileName { get; set; } = "Standard";

        /// <summary>
        /// Forgets every registered service and component.
        /// </summary>
        public void Clear()
        {
            lock (_instances)
            {
                _instances.Clear();
            }
            FrameForm = null;
        }

        /// <summary>
        /// Registers an instance under every type that it is.
        /// </summary>
        public void Register(object instance)
        {
            lock (_instances)
            {
                _instances.Add(instance);
            }
        }

        /// <summary>
        /// Every registered instance of T, in the order of registration.
        /// </summary>
        public T[] GetInstances<T>()
        {
            lock (_instances)
            {
                return _instances.OfType<T>().ToArray();
            }
        }

        /// <summary>
        /// The instance of T registered last, or the default value.
        /// </summary>
        public T GetInstance<T>()
        {
            return GetInstances<T>().LastOrDefault();
        }

        public void InjectDependencies(object target, Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = null;
                Type propertyType = property.PropertyType;
                if (property.IsDefined(typeof(InjectSingleInstanceAttribute), true))
                {
                    Type serviceType = propertyType.GetGenericArguments()[0];
                    value = Activator.CreateInstance(typeof(SingleInstanceProvider<>).MakeGenericType(serviceType), this,
                        property.GetCustomAttribute<InjectSingleInstanceAttribute>(true).Optional);
                }
                else if (property.IsDefined(typeof(InjectMultipleInstancesAttribute), true))
                {
                    Type serviceType = propertyType.GetGenericArguments()[0];
                    value = Activator.CreateInstance(typeof(MultipleInstancesProvider<>).MakeGenericType(serviceType), this);
                }
                else if (property.IsDefined(typeof(InjectFrameFormAttribute), true))
                {
                    value = new FrameFormProxy(this);
                }
                else if (property.IsDefined(typeof(InjectActiveProfileAttribute), true))
                {
                    value = new ProfileInformation(this);
                }
                else
                {
                    continue;
                }
                property.SetValue(target, value);
            }
            (target as IDependencyInjectable)?.InjectionComplete();
        }

        private class SingleInstanceProvider<T> : ISharedSingleInstanceProvider<T>
        {
            private readonly ComponentModel _model;
            private readonly bool _bOptional;

            public SingleInstanceProvider(ComponentModel model, bool bOptional)
            {
                _model = model;
                _bOptional = bOptional;
            }

            public T Value
            {
                get
                {
                    T value = _model.GetInstance<T>();
                    if (value == null && !_bOptional)
                        throw new InvalidOperationException("The host has no service " + typeof(T).Name + ".");
                    return value;
                }
            }
        }

        private class MultipleInstancesProvider<T> : ISharedMultipleInstancesProvider<T>
        {
            private readonly ComponentModel _model;

            public MultipleInstancesProvider(ComponentModel model)
            {
                _model = model;
            }

            public IEnumerable<T> Value
            {
                get { return _model.GetInstances<T>(); }
            }
        }

        private class FrameFormProxy : IWinFormWrapperProxy
        {
            private readonly ComponentModel _model;

            public FrameFormProxy(ComponentModel model)
            {
                _model = model;
            }

            public IWinFormWrapper FrameForm
            {
                get { return _model.FrameForm; }
            }
        }

        private class ProfileInformation : IProfileInformation
        {
            private readonly ComponentModel _model;

            public ProfileInformation(ComponentModel model)
            {
                _model = model;
            }

            public string ProfileName
            {
                get { return _model.ProfileName; }
            }
        }
    }
}

namespace PELTELOR.ElreVia.Core.Components
{
    /// <summary>
    /// Loads the components: every DLL in the host's folder, and in it each class that carries
    /// TypeGuid.
    /// </summary>
    public class ComponentManager
    {
        public static ComponentManager Singleton { get; } = new ComponentManager();

        /// <summary>
        /// The host's folder.
        /// </summary>
        public string RootFolder
        {
            get { return Path.GetDirectoryName(typeof(ComponentManager).Assembly.Location); }
        }

        /// <summary>
        /// Creates and registers the components of every DLL in the root folder, and returns those
        /// that are system instances.
        /// </summary>
        public IList<ISystemInstanceRequiresInitialization> LoadComponents()
        {
            var systemInstances = new List<ISystemInstanceRequiresInitialization>();
            foreach (string stFile in Directory.GetFiles(RootFolder, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(stFile).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !type.IsDefined(typeof(TypeGuidAttribute), false))
                        continue;
                    object component = Activator.CreateInstance(type, true);
                    ComponentModel.ComponentModel.Singleton.Register(component);
                    if (type.IsDefined(typeof(SystemInterfaceAttribute), false) && component is ISystemInstanceRequiresInitialization systemInstance)
                        systemInstances.Add(systemInstance);
                }
            }
            return systemInstances;
        }
    }
}

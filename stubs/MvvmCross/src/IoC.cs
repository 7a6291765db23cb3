// Stand-in for MvvmCross's IoC container (Mvx.IoCProvider): registrations, lazy singletons and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>The container; null until a setup (or a test) calls MvxIoCProvider.Initialize.</summary>
        public static MvxIoCProvider IoCProvider { get; internal set; }
    }
}

namespace MvvmCross.IoC
{
    public class MvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();

        /// <summary>Creates a new, empty container and makes it Mvx.IoCProvider.</summary>
        public static MvxIoCProvider Initialize() => Mvx.IoCProvider = new MvxIoCProvider();

        private void Register(Type type, Func<object> resolver)
        {
            // A later registration of a type replaces the earlier one.
            lock (resolvers)
                resolvers[type] = resolver;
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class =>
            Register(typeof(TInterface), () => instance);

        /// <summary>Each resolve calls the factory again.</summary>
        public void RegisterType(Type type, Func<object> constructor) => Register(type, constructor);

        /// <summary>Each resolve builds a new TToConstruct.</summary>
        public void RegisterType<TFrom, TToConstruct>() where TFrom : class where TToConstruct : class, TFrom =>
            Register(typeof(TFrom), () => IoCConstruct(typeof(TToConstruct)));

        /// <summary>One shared instance, built with its constructor arguments on the first resolve.</summary>
        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var instance = new Lazy<object>(() => IoCConstruct(typeof(TType)), LazyThreadSafetyMode.ExecutionAndPublication);
            Register(typeof(TInterface), () => instance.Value);
        }

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface =>
            RegisterSingleton((TInterface)IoCConstruct(typeof(TType)));

        public bool TryResolve<T>(out T resolved) where T : class
        {
            Func<object> resolver;
            lock (resolvers)
                resolvers.TryGetValue(typeof(T), out resolver);
            resolved = (T)resolver?.Invoke();
            return resolver != null;
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        private object Resolve(Type type)
        {
            Func<object> resolver;
            lock (resolvers)
                if (!resolvers.TryGetValue(type, out resolver))
                    throw new InvalidOperationException($"Failed to resolve type {type.FullName}: nothing is registered for it");
            return resolver();
        }

        /// <summary>
        /// Builds the type through its public constructor with the most parameters, each resolved
        /// from the container.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"Failed to construct {type.FullName}: it has no public constructor");
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null,
                constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray(), null);
        }
    }

    /// <summary>
    /// Property injection: nothing in the app injects properties; the type is here because 010's
    /// linker list names its constructor.
    /// </summary>
    public class MvxPropertyInjector
    {
    }
}

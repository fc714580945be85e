/*
 * Wraps one Unity container that this object creates and owns; the Register and Inject methods add
 * to it and the Get methods resolve from it, so an interface must be registered before it is
 * resolved.
 */
using System;
using Unity;
using Unity.Lifetime;

namespace LandmarkWeb
{
    /// <summary>
    /// The service locator that Bootstapper.InitializeIoc installs, over a Unity container.
    /// </summary>
    public class UnityServiceLocator : ISimpleServiceLocator
    {
        private readonly IUnityContainer container = new UnityContainer();

        public T Get<T>()
        {
            return container.Resolve<T>();
        }

        public Type Get(Type type)
        {
            return container.Resolve(type) as Type;
        }

        public T Get<T>(string key)
        {
            return container.Resolve<T>(key);
        }

        public void Inject<T>(T instance)
        {
            // Unity keeps only a weak reference to an externally controlled instance and does not
            // dispose it, so the caller must keep it alive.
            container.RegisterInstance(instance, new ExternallyControlledLifetimeManager());
        }

        public void InjectAsSingleton<T>(T instance)
        {
            // The container holds this instance and returns it for every later resolve.
            container.RegisterInstance(instance, new ContainerControlledLifetimeManager());
        }

        public void Register<TInterface, TImplementor>() where TImplementor : TInterface
        {
            // With no lifetime manager, each resolve builds a new instance.
            container.RegisterType<TInterface, TImplementor>();
        }

        public void Register<TInterface, TImplementor>(string key) where TImplementor : TInterface
        {
            // A keyed registration is found only through Get<T>(key) with the same key.
            container.RegisterType<TInterface, TImplementor>(key);
        }

        public void RegisterAsSingleton<TInterface, TImplementor>() where TImplementor : TInterface
        {
            // The first resolve builds the instance, and later resolves reuse it.
            container.RegisterType<TInterface, TImplementor>(new ContainerControlledLifetimeManager());
        }
    }
}

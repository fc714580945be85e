/*
 * Contract for a small service locator: register implementations per interface, optionally keyed
 * or as singletons, inject ready-made instances, and resolve them by type or key.
 */
namespace LandmarkWeb
{
    using System;

    public interface ISimpleServiceLocator
    {
        T Get<T>();

        Type Get(Type type);

        T Get<T>(string key);

        void Inject<T>(T instance);

        void InjectAsSingleton<T>(T instance);

        void Register<TInterface, TImplementor>() where TImplementor : TInterface;

        void Register<TInterface, TImplementor>(string key) where TImplementor : TInterface;

        void RegisterAsSingleton<TInterface, TImplementor>() where TImplementor : TInterface;
    }
}

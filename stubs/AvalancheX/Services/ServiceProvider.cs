// Stand-in for the AvalancheX framework: the service registry through which the code reaches the persister and host classes.
using System;
using System.Collections.Concurrent;
using AvalancheX.Data;

namespace AvalancheX.Services
{
    public static class ServiceProvider
    {
        private static readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();

        static ServiceProvider()
        {
            Register<IPersister>(new MariaDbPersister());
            Register<ITransactionScopeFactory>(new TransactionScopeFactory());
        }

        public static void Register<T>(T instance) => _factories[typeof(T)] = () => instance;

        /// <summary>The registered implementation, or null when none is.</summary>
        public static T GetService<T>() => _factories.TryGetValue(typeof(T), out var f) ? (T)f() : default(T);
    }
}

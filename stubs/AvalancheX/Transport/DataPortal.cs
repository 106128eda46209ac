// Stand-in for the AvalancheX framework: the data portal, run in process; operations run with ExecutionLocation Server.
using System;
using System.Reflection;
using System.Threading.Tasks;
using AvalancheX.Business;

namespace AvalancheX.Transport
{
    [Flags]
    public enum DataPortalOperation { Create = 1, Fetch = 2, Update = 4, Delete = 8, Execute = 16, All = 31 }

    /// <summary>Marks an operation that runs on the caller's side; in process, every operation does.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class RunLocalAttribute : Attribute
    {
        public RunLocalAttribute() : this(DataPortalOperation.All) { }
        public RunLocalAttribute(DataPortalOperation operation) { }
    }
}

namespace AvalancheX.Transport.Client
{
    public class DataPortalResult<T> : EventArgs
    {
        public DataPortalResult(T obj, Exception error) { Object = obj; Error = error; }
        public T Object { get; }
        public Exception Error { get; }
    }

    public static partial class DataPortal
    {
        private static T New<T>() => (T)Activator.CreateInstance(typeof(T), true);

        private static T OnServer<T>(T obj, Action<IDataPortalTarget> op)
        {
            bool was = ApplicationContext.OnServer;
            ApplicationContext.OnServer = true;
            try
            {
                op((IDataPortalTarget)obj);
                return obj;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            finally
            {
                ApplicationContext.OnServer = was;
            }
        }

        private static void Mark(object obj, bool old)
        {
            var m = obj.GetType().GetMethod(old ? "MarkOld" : "MarkNew", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (m != null && obj is ITrackStatus) m.Invoke(obj, null);
        }

        public static T Fetch<T>() => Fetch<T>(null);
        public static T Fetch<T>(object criteria)
        {
            var obj = OnServer(New<T>(), t => t.PortalFetch(criteria));
            Mark(obj, true);
            return obj;
        }
        public static Task<T> FetchAsync<T>() => FetchAsync<T>(null);
        public static Task<T> FetchAsync<T>(object criteria) => Task.Run(() => Fetch<T>(criteria));
        public static void BeginFetch<T>(EventHandler<DataPortalResult<T>> callback) => BeginFetch(null, callback);
        public static void BeginFetch<T>(object criteria, EventHandler<DataPortalResult<T>> callback) => Begin(() => Fetch<T>(criteria), callback);

        public static T Create<T>() => Create<T>(null);
        public static T Create<T>(object criteria)
        {
            var obj = OnServer(New<T>(), t => t.PortalCreate(criteria));
            Mark(obj, false);
            return obj;
        }
        public static Task<T> CreateAsync<T>() => CreateAsync<T>(null);
        public static Task<T> CreateAsync<T>(object criteria) => Task.Run(() => Create<T>(criteria));

        /// <summary>Saves: DataPortalUpdate, or DataPortalDeleteSelf for a deleted object; then marks it old (or new once deleted).</summary>
        public static T Update<T>(T obj)
        {
            OnServer(obj, t => t.PortalUpdate());
            var m = obj.GetType().GetMethod("MarkAfterSave", BindingFlags.Instance | BindingFlags.NonPublic);
            m?.Invoke(obj, null);
            return obj;
        }

        public static T Execute<T>(T command) => OnServer(command, t => t.PortalExecute());
        public static Task<T> ExecuteAsync<T>(T command) => Task.Run(() => Execute(command));
        public static Task<T> ExecuteAsync<T>(T command, object criteria) => Task.Run(() => OnServer(command, t => ((IExecuteTarget)t).PortalExecute(criteria)));


        private static void Begin<T>(Func<T> work, EventHandler<DataPortalResult<T>> callback)
        {
            Task.Run(() =>
            {
                T result = default(T);
                Exception error = null;
                try { result = work(); } catch (Exception e) { error = e; }
                callback?.Invoke(null, new DataPortalResult<T>(result, error));
            });
        }
    }
}

// Stand-in for the AvalancheX framework: the persister, on MariaDB through MySqlConnector, and its transaction scope.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using MySqlConnector;

namespace AvalancheX.Data
{
    public interface IPersister
    {
        void Execute(string procedure, DataMap parameters);
        void Execute(string procedure, DataMap parameters, int timeout, bool inTransaction);
        DataMap[] Fetch(string procedure, DataMapping[] columns, DataMap parameters);
        DataMap[] Fetch(string command, string commandType, DataMapping[] columns, DataMap parameters, int timeout = -1);
        DataMap[] Fetch(string connectionCode, string procedure, int timeout, DataMapping[] columns, DataMap parameters);
        /// <summary>All columns of the first result set, NULL as null.</summary>
        DataMap[] Fetch(string connectionCode, string procedure, int timeout, DataMap parameters);
    }

    public interface ITransactionScope : IDisposable
    {
        void Complete();
    }

    public interface ITransactionScopeFactory
    {
        ITransactionScope Create();
    }

    /// <summary>
    /// Runs procedures and "Text" commands. A procedure gets exactly its own parameters: each is taken from
    /// the map by name (missing ones are NULL); OUT and INOUT values are written back into the map, NULL as
    /// the mapping type's "not set" value. int[] values go as a JSON array text.
    /// </summary>
    public class MariaDbPersister : IPersister
    {
        private static readonly ConcurrentDictionary<string, (string Name, string Mode)[]> _procParameters = new ConcurrentDictionary<string, (string, string)[]>();

        public void Execute(string procedure, DataMap parameters) => Run(null, procedure, -1, parameters, null, false);
        public void Execute(string procedure, DataMap parameters, int timeout, bool inTransaction)
        {
            if (!inTransaction || TransactionScope.Current != null) { Run(null, procedure, timeout, parameters, null, false); return; }
            using (var scope = new TransactionScope())
            {
                Run(null, procedure, timeout, parameters, null, false);
                scope.Complete();
            }
        }
        public DataMap[] Fetch(string procedure, DataMapping[] columns, DataMap parameters) => Run(null, procedure, -1, parameters, columns, true);
        public DataMap[] Fetch(string connectionCode, string procedure, int timeout, DataMapping[] columns, DataMap parameters) => Run(connectionCode, procedure, timeout, parameters, columns, true);
        public DataMap[] Fetch(string connectionCode, string procedure, int timeout, DataMap parameters) => Run(connectionCode, procedure, timeout, parameters, null, true);

        public DataMap[] Fetch(string command, string commandType, DataMapping[] columns, DataMap parameters, int timeout = -1)
        {
            if (!string.Equals(commandType, "Text", StringComparison.OrdinalIgnoreCase))
                return Run(null, command, timeout, parameters, columns, true);
            return Use(null, (conn, tx) =>
            {
                using (var cmd = new MySqlCommand(command, conn, tx))
                {
                    cmd.CommandTimeout = timeout > 0 ? timeout : 0;
                    foreach (var kv in parameters ?? new DataMap())
                        cmd.Parameters.AddWithValue("@" + kv.Key.Name, ToDb(kv.Value));
                    using (var r = cmd.ExecuteReader())
                        return Read(r, columns);
                }
            });
        }

        private DataMap[] Run(string connectionCode, string procedure, int timeout, DataMap parameters, DataMapping[] columns, bool read)
        {
            parameters = parameters ?? new DataMap();
            return Use(connectionCode, (conn, tx) =>
            {
                var defined = _procParameters.GetOrAdd(conn.Database + "." + procedure, _ => ReadParameters(conn, tx, procedure));
                using (var cmd = new MySqlCommand(procedure, conn, tx) { CommandType = CommandType.StoredProcedure })
                {
                    cmd.CommandTimeout = timeout > 0 ? timeout : 0;
                    foreach (var (name, mode) in defined)
                    {
                        parameters.TryGetValue(name, out object value);
                        var p = cmd.Parameters.AddWithValue("@" + name, ToDb(value));
                        p.Direction = mode == "OUT" ? ParameterDirection.Output : mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.Input;
                    }
                    DataMap[] rows;
                    using (var r = cmd.ExecuteReader())
                    {
                        rows = Read(r, columns);
                        while (r.NextResult()) { }
                    }
                    foreach (var (name, mode) in defined.Where(d => d.Mode != "IN"))
                    {
                        var mapping = parameters.GetMapping(name);
                        if (mapping == null) continue;
                        parameters[mapping.Name] = DataValue.To(mapping.Type, cmd.Parameters["@" + name].Value);
                    }
                    return rows;
                }
            });
        }

        private static (string, string)[] ReadParameters(MySqlConnection conn, MySqlTransaction tx, string procedure)
        {
            using (var cmd = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", conn, tx))
            {
                cmd.Parameters.AddWithValue("@name", procedure);
                var list = new List<(string, string)>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) list.Add((r.GetString(0), r.GetString(1)));
                return list.ToArray();
            }
        }

        private static DataMap[] Read(MySqlDataReader r, DataMapping[] columns)
        {
            var rows = new List<DataMap>();
            while (r.Read())
            {
                var row = new DataMap();
                if (columns == null)
                {
                    for (int i = 0; i < r.FieldCount; i++)
                        if (!row.ContainsKey(r.GetName(i))) row.Add(r.GetName(i), r.IsDBNull(i) ? null : r.GetValue(i));
                }
                else
                {
                    foreach (var c in columns)
                    {
                        int i = r.GetOrdinal(c.Name);
                        row.Add(c, DataValue.To(c.Type, r.IsDBNull(i) ? null : r.GetValue(i)));
                    }
                }
                rows.Add(row);
            }
            return rows.ToArray();
        }

        internal static object ToDb(object value)
        {
            if (DataValue.IsNotSet(value)) return DBNull.Value;
            switch (value)
            {
                case int[] ids: return "[" + string.Join(",", ids) + "]";
                case Enum e: return Convert.ToInt32(e);
                case System.Xml.XmlNode x: return x.OuterXml;
                default: return value;
            }
        }

        private static T Use<T>(string connectionCode, Func<MySqlConnection, MySqlTransaction, T> work)
        {
            connectionCode = connectionCode ?? ApplicationContext.DefaultConnectionStringCode;
            var scope = TransactionScope.Current;
            if (scope != null) return work(scope.GetConnection(connectionCode), scope.GetTransaction(connectionCode));
            using (var conn = new MySqlConnection(ApplicationContext.ConfigurationManager.GetConnectionString(connectionCode)))
            {
                conn.Open();
                return work(conn, null);
            }
        }
    }

    /// <summary>A real transaction per connection code; nested scopes join the outer one, which commits.</summary>
    public class TransactionScope : ITransactionScope
    {
        private static readonly AsyncLocal<TransactionScope> _current = new AsyncLocal<TransactionScope>();
        private readonly TransactionScope _outer;
        private readonly Dictionary<string, (MySqlConnection, MySqlTransaction)> _open;
        private bool _completed, _disposed;
        private bool _doomed;

        internal static TransactionScope Current => _current.Value;

        public TransactionScope()
        {
            _outer = _current.Value;
            _open = _outer?._open ?? new Dictionary<string, (MySqlConnection, MySqlTransaction)>();
            _current.Value = this;
        }

        internal MySqlConnection GetConnection(string code) => Open(code).Item1;
        internal MySqlTransaction GetTransaction(string code) => Open(code).Item2;

        private (MySqlConnection, MySqlTransaction) Open(string code)
        {
            lock (_open)
            {
                if (!_open.TryGetValue(code, out var pair))
                {
                    var conn = new MySqlConnection(ApplicationContext.ConfigurationManager.GetConnectionString(code));
                    conn.Open();
                    pair = (conn, conn.BeginTransaction());
                    _open[code] = pair;
                }
                return pair;
            }
        }

        public void Complete() => _completed = true;

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _current.Value = _outer;
            if (_outer != null)
            {
                if (!_completed) _outer._doomed = true;
                return;
            }
            foreach (var (conn, tx) in _open.Values)
            {
                if (_completed && !_doomed) tx.Commit(); else tx.Rollback();
                conn.Dispose();
            }
            _open.Clear();
        }
    }

    public class TransactionScopeFactory : ITransactionScopeFactory
    {
        public ITransactionScope Create() => new TransactionScope();
    }
}

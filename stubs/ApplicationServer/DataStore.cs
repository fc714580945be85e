// Stands in for the database of the back-end application server that the site reaches
// through Landmark.ServiceAgents: an in-memory store of entities, loaded at first use from
// the JSON seed files stubs/data/<TypeName>.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Landmark.Domain.MainModule.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// One table per entity type, keyed by the entity's Id property. Callers always get
    /// copies, as they would from a remote server: a change is kept only when it is
    /// written back. Every access holds one lock.
    /// </summary>
    internal sealed class DataStore
    {
        private static readonly object Sync = new object();
        private static DataStore _instance;

        private readonly Dictionary<Type, IList> _tables = new Dictionary<Type, IList>();
        private readonly Dictionary<Type, long> _lastIds = new Dictionary<Type, long>();
        private readonly JsonSerializerSettings _copySettings = new JsonSerializerSettings
        {
            ContractResolver = new WritablePropertiesResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.Auto
        };

        private DataStore()
        {
            DataFolder = FindDataFolder();
        }

        public static DataStore Instance
        {
            get
            {
                lock (Sync)
                {
                    if (_instance == null)
                        _instance = new DataStore();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The folder stubs/data, found by walking up from the application's base folder
        /// (the site runs from src, the tests from tests/.../bin).
        /// </summary>
        public string DataFolder { get; private set; }

        public List<T> GetAll<T>() where T : class
        {
            lock (Sync)
            {
                return Table<T>().Select(Copy).ToList();
            }
        }

        public List<T> Find<T>(Func<T, bool> predicate) where T : class
        {
            lock (Sync)
            {
                return Table<T>().Where(predicate).Select(Copy).ToList();
            }
        }

        public T FirstOrDefault<T>(Func<T, bool> predicate) where T : class
        {
            lock (Sync)
            {
                T found = Table<T>().FirstOrDefault(predicate);
                return found == null ? null : Copy(found);
            }
        }

        public T GetById<T>(long id) where T : class
        {
            return FirstOrDefault<T>(x => GetId(x) == id);
        }

        /// <summary>
        /// Adds a copy of the entity; an Id of 0 (on the entity and on every entity in its
        /// lists) gets the next free one, which is also set on the caller's object.
        /// </summary>
        public T Add<T>(T entity) where T : class
        {
            lock (Sync)
            {
                AssignIds(entity);
                Table<T>().Add(Copy(entity));
                return entity;
            }
        }

        /// <summary>
        /// Replaces the stored entity with the same Id by a copy of this one; an entity
        /// not stored yet is added.
        /// </summary>
        public T Save<T>(T entity) where T : class
        {
            lock (Sync)
            {
                List<T> table = Table<T>();
                long id = GetId(entity);
                int index = id == 0 ? -1 : table.FindIndex(x => GetId(x) == id);
                AssignIds(entity);
                if (index < 0)
                    table.Add(Copy(entity));
                else
                    table[index] = Copy(entity);
                return entity;
            }
        }

        public void Delete<T>(T entity) where T : class
        {
            lock (Sync)
            {
                long id = GetId(entity);
                Table<T>().RemoveAll(x => GetId(x) == id);
            }
        }

        public T Copy<T>(T entity) where T : class
        {
            if (entity == null)
                return null;
            string json = JsonConvert.SerializeObject(entity, typeof(T), _copySettings);
            T copy = (T)JsonConvert.DeserializeObject(json, entity.GetType(), _copySettings);
            // A document's link to its order is not copied (it would loop): the order's copy links its documents.
            Order order = copy as Order;
            if (order != null)
                order.Documents.ForEach(x => x.Order = order);
            return copy;
        }

        public static long GetId(object entity)
        {
            PropertyInfo property = entity == null ? null : entity.GetType().GetProperty("Id");
            if (property == null)
                return 0;
            object value = property.GetValue(entity, null);
            return value == null ? 0 : Convert.ToInt64(value);
        }

        private List<T> Table<T>() where T : class
        {
            IList table;
            if (!_tables.TryGetValue(typeof(T), out table))
            {
                List<T> rows = new List<T>();
                _tables[typeof(T)] = rows;
                rows.AddRange(Load<T>());
                table = rows;
            }
            return (List<T>)table;
        }

        private List<T> Load<T>() where T : class
        {
            string path = DataFolder == null ? null : Path.Combine(DataFolder, typeof(T).Name + ".json");
            List<T> rows = null;
            if (path != null && File.Exists(path))
                rows = JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path));
            rows = rows ?? new List<T>();
            long last;
            _lastIds.TryGetValue(typeof(T), out last);
            _lastIds[typeof(T)] = Math.Max(last, rows.Select(x => GetId(x)).DefaultIfEmpty(0L).Max());
            foreach (T row in rows)
                AssignIds(row);
            return rows;
        }

        /// <summary>
        /// Gives an Id to the entity and to the entities in its list properties that have
        /// none, and notes the Ids already in use so that new ones never clash.
        /// </summary>
        private void AssignIds(object entity)
        {
            if (entity == null)
                return;
            Type type = entity.GetType();
            PropertyInfo idProperty = type.GetProperty("Id");
            if (idProperty != null && idProperty.CanWrite)
            {
                long id = GetId(entity);
                long last;
                if (id == 0)
                    EnsureLoaded(type);
                _lastIds.TryGetValue(type, out last);
                if (id == 0)
                {
                    id = last + 1;
                    idProperty.SetValue(entity, Convert.ChangeType(id, Nullable.GetUnderlyingType(idProperty.PropertyType) ?? idProperty.PropertyType), null);
                }
                _lastIds[type] = Math.Max(last, id);
            }

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !property.CanRead || !property.CanWrite)
                    continue;
                if (property.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                    continue;
                if (!property.PropertyType.IsGenericType)
                    continue;
                Type itemType = property.PropertyType.GetGenericArguments()[0];
                if (itemType.IsValueType || itemType == typeof(string) || itemType.GetProperty("Id") == null)
                    continue;
                IEnumerable items = property.GetValue(entity, null) as IEnumerable;
                if (items == null)
                    continue;
                foreach (object item in items)
                    AssignIds(item);
            }
        }

        private void EnsureLoaded(Type type)
        {
            if (!_tables.ContainsKey(type))
                typeof(DataStore).GetMethod("Table", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(type).Invoke(this, null);
        }

        private static string FindDataFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (folder != null)
            {
                string candidate = Path.Combine(folder.FullName, "stubs", "data");
                if (Directory.Exists(candidate))
                    return candidate;
                folder = folder.Parent;
            }
            return null;
        }

        /// <summary>
        /// Copies carry only what can be written back: properties with a public getter and
        /// setter.
        /// </summary>
        private sealed class WritablePropertiesResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                        && p.GetGetMethod() != null && p.GetSetMethod() != null)
                    .Cast<MemberInfo>()
                    .ToList();
            }
        }
    }
}

// Stand-in for the host program's data model: an Access holds meta information (name, base
// directory, associated resources) and named relations of nodes, changed inside transactions.
// Plain and in memory; Operations.cs reads and writes it as files. Not the real data model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.DataAccessOperations;

namespace TorneTec.Hbc.Data
{
    public class Access
    {
        public Access()
        {
            MetaInfoAspect = new MetaInfoAspect(this);
            DataAspect = new DataAspect();
            TransactionAspect = new TransactionAspect(this);
        }

        public MetaInfoAspect MetaInfoAspect { get; private set; }
        public DataAspect DataAspect { get; private set; }
        public TransactionAspect TransactionAspect { get; private set; }
    }

    /// <summary>
    /// A node of a relation: named values (its name among them) and child nodes.
    /// </summary>
    public class Node : IObjectBase
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public readonly List<Node> Children = new List<Node>();

        public Node(string name)
        {
            Values["Name"] = name;
        }

        public string Get(string key)
        {
            string value;
            Values.TryGetValue(key, out value);
            return value;
        }

        public Node With(string key, string value)
        {
            Values[key] = value;
            return this;
        }

        public override string ToString()
        {
            return Get("Name");
        }

        public XElement ToXml()
        {
            return new XElement("Node", Values.Select(v => new XAttribute(v.Key, v.Value ?? "")),
                Children.Select(c => c.ToXml()));
        }

        public static Node FromXml(XElement element)
        {
            Node node = new Node(null);
            foreach (XAttribute a in element.Attributes())
            {
                node.Values[a.Name.LocalName] = a.Value;
            }
            node.Children.AddRange(element.Elements("Node").Select(FromXml));
            return node;
        }
    }

    public class RelationAccessor : IRelationAccessor
    {
        private readonly List<IObjectBase> nodes = new List<IObjectBase>();

        public event Action<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> Changed;

        public IEnumerable<IObjectBase> TopNodes
        {
            get { return nodes.ToList(); }
        }

        public void Add(params IObjectBase[] added)
        {
            nodes.AddRange(added);
            OnChanged();
        }

        public void Clear()
        {
            nodes.Clear();
            OnChanged();
        }

        internal void Release()
        {
            Changed = null;
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, new ForestChangedEventArgs<IObjectBase>());
            }
        }
    }

    public class MetaInfoAspect
    {
        public class EventArgs
        {
            public bool AssociatedResourcesChanged;
        }

        private readonly Access owner;
        private readonly List<Dictionary<string, string>> resources = new List<Dictionary<string, string>>();
        private string name;
        private string baseDirectory;
        internal bool changed;
        internal bool resourcesChanged;

        internal MetaInfoAspect(Access owner)
        {
            this.owner = owner;
        }

        public string Name
        {
            get { return name; }
            set { name = value; changed = true; }
        }

        public string BaseDirectory
        {
            get { return baseDirectory; }
            set { baseDirectory = value; changed = true; }
        }

        /// <summary>
        /// A snapshot, so that callers may remove resources while they loop.
        /// </summary>
        public IEnumerable<object> AssociatedResources
        {
            get { return resources.ToList(); }
        }

        public object AddAssociatedResource()
        {
            var resource = new Dictionary<string, string>();
            resources.Add(resource);
            changed = resourcesChanged = true;
            return resource;
        }

        public void RemoveAssociatedResource(object resource)
        {
            if (resources.Remove((Dictionary<string, string>)resource))
            {
                changed = resourcesChanged = true;
            }
        }

        public void AttachAssociatedResourceData(object resource, string key, string value)
        {
            ((Dictionary<string, string>)resource)[key] = value;
            changed = resourcesChanged = true;
        }

        public bool HasAttachedAssociatedResourceDataKey(object resource, string key)
        {
            return ((Dictionary<string, string>)resource).ContainsKey(key);
        }

        public string GetAttachedAssociatedResourceData(object resource, string key)
        {
            string value;
            ((Dictionary<string, string>)resource).TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// The application's data model lies in the application itself.
        /// </summary>
        public Access GetRelatedAccess(string relatedName)
        {
            return relatedName == "DataModel" ? owner : null;
        }
    }

    public class DataAspect
    {
        internal readonly Dictionary<string, RelationAccessor> Relations = new Dictionary<string, RelationAccessor>();
        internal readonly Dictionary<string, Dictionary<object, object>> Mappers = new Dictionary<string, Dictionary<object, object>>();

        /// <summary>
        /// Returns the named relation, made empty on first use; the kind is not told apart here.
        /// </summary>
        public RelationAccessor GetRelationAccessor(string relationName, int kind = 0)
        {
            RelationAccessor relation;
            if (!Relations.TryGetValue(relationName, out relation))
            {
                Relations[relationName] = relation = new RelationAccessor();
            }
            return relation;
        }

        public IDataAccessor<T> GetDataAccessor<T>(string key)
        {
            return new ValueAccessor<T>(o => (T)(object)((Node)o).Get(key));
        }

        public IDataMapper<K, V> GetDataMapper<K, V>(string mapperName)
        {
            return new ValueMapper<K, V>(k => (V)Mappers[mapperName][k]);
        }
    }

    public class ValueAccessor<T> : IDataAccessor<T>
    {
        private readonly Func<IObjectBase, T> read;

        public ValueAccessor(Func<IObjectBase, T> read)
        {
            this.read = read;
        }

        public T GetValue(IObjectBase obj)
        {
            return read(obj);
        }
    }

    public class ValueMapper<K, V> : IDataMapper<K, V>
    {
        private readonly Func<K, V> read;

        public ValueMapper(Func<K, V> read)
        {
            this.read = read;
        }

        public V GetValue(K key)
        {
            return read(key);
        }
    }

    public class TransactionAspect
    {
        public class TransactionEndEventArgs
        {
            /// <summary>
            /// Set when the meta information changed since the last event.
            /// </summary>
            public MetaInfoAspect.EventArgs MetaInfoAspect;
        }

        private readonly Access owner;
        private int depth;
        private bool writing;

        internal TransactionAspect(Access owner)
        {
            this.owner = owner;
        }

        public event Action<Access, TransactionEndEventArgs> Changed;

        internal void Begin(bool write)
        {
            depth++;
            writing |= write;
        }

        /// <summary>
        /// Ends a transaction; the end of the outermost one that wrote raises Changed.
        /// </summary>
        internal void End()
        {
            if (--depth > 0 || !writing)
            {
                return;
            }
            writing = false;
            MetaInfoAspect meta = owner.MetaInfoAspect;
            var e = new TransactionEndEventArgs();
            if (meta.changed)
            {
                e.MetaInfoAspect = new MetaInfoAspect.EventArgs { AssociatedResourcesChanged = meta.resourcesChanged };
                meta.changed = meta.resourcesChanged = false;
            }
            if (Changed != null)
            {
                Changed(owner, e);
            }
        }

        internal void Release()
        {
            Changed = null;
        }
    }
}

namespace TorneTec.DataAccessOperations
{
    public interface IRelationAccessor : IForest<IObjectBase>
    {
    }

    public interface IDataAccessor<T>
    {
        T GetValue(IObjectBase obj);
    }

    public interface IDataMapper<K, V>
    {
        V GetValue(K key);
    }
}

namespace torneTec.DataAccessOperations
{
    using TorneTec.Hbc.Data;

    public static class TransactionHelper
    {
        public static IDisposable CreateReadTransaction(Access acc)
        {
            return new Transaction(acc.TransactionAspect, false);
        }

        /// <summary>
        /// Like CreateReadTransaction, but no transaction and no error without an access.
        /// </summary>
        public static IDisposable CreateReadTransactionSafe(Access acc)
        {
            return acc == null ? null : CreateReadTransaction(acc);
        }

        public static IDisposable CreateWriteTransaction(Access acc, string transactionName)
        {
            return new Transaction(acc.TransactionAspect, true);
        }

        private class Transaction : IDisposable
        {
            private TransactionAspect aspect;

            public Transaction(TransactionAspect aspect, bool write)
            {
                this.aspect = aspect;
                aspect.Begin(write);
            }

            public void Dispose()
            {
                if (aspect != null)
                {
                    aspect.End();
                    aspect = null;
                }
            }
        }
    }
}

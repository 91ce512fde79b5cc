// Stand-in for LINQ to SharePoint (Microsoft.SharePoint.Linq): entity lists as IQueryable over the
// list's items, mapped through ColumnAttribute and ICustomMapping, with the query text written to
// DataContext.Log and new items written by SubmitChanges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Linq
{
    public class DataContext : IDisposable
    {
        internal readonly List<KeyValuePair<string, object>> Inserts = new List<KeyValuePair<string, object>>();

        public DataContext(string requestUrl)
        {
            Web = requestUrl;
        }

        public string Web { get; private set; }

        public TextWriter Log { get; set; }

        public EntityList<T> GetList<T>(string listName)
        {
            return new EntityList<T>(this, listName);
        }

        /// <summary>
        /// Writes the entities given to InsertOnSubmit as new items of their lists.
        /// </summary>
        public void SubmitChanges()
        {
            // Only inserts are written in this stub; the real SubmitChanges also saves changes to
            // and deletions of the entities the context tracks.
            SPWeb web = new SPSite(Web).OpenWeb();
            ContentDatabase.Change(root =>
            {
                foreach (KeyValuePair<string, object> insert in Inserts)
                {
                    XElement list = ContentDatabase.List(root, insert.Key);
                    int id = list.Elements("Item").Select(i => (int)i.Element("ID")).DefaultIfEmpty(0).Max() + 1;
                    XElement element = new XElement("Item", new XElement("ID", id),
                        new XElement("Created", SPListItem.ToText(DateTime.Now)),
                        new XElement("Author", web.CurrentUser.ID + ";#" + web.CurrentUser.Name));
                    SPListItem item = new SPListItem(new SPList(web, list), element);
                    foreach (KeyValuePair<ColumnAttribute, FieldInfo> column in EntityMapper.Columns(insert.Value.GetType()))
                    {
                        object value = column.Value.GetValue(insert.Value);
                        if (!column.Key.ReadOnly && value != null)
                            item[column.Key.Name] = EntityMapper.ToChoice(value);
                    }
                    ICustomMapping mapping = insert.Value as ICustomMapping;
                    if (mapping != null)
                        mapping.MapTo(item);
                    list.Add(element);
                }
            });
            Inserts.Clear();
        }

        /// <summary>
        /// Dispose does nothing in this stub; the real DataContext releases the SharePoint site and
        /// web objects it opened.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal interface IEntitySource
    {
        object Execute(Expression expression, bool sequence);
    }

    public class EntityList<TEntity> : EntityQuery<TEntity>, IEntitySource
    {
        private readonly DataContext context;
        private readonly string listName;

        internal EntityList(DataContext context, string listName)
            : base(null, null)
        {
            this.context = context;
            this.listName = listName;
        }

        public void InsertOnSubmit(TEntity entity)
        {
            context.Inserts.Add(new KeyValuePair<string, object>(listName, entity));
        }

        public override string ToString()
        {
            return listName;
        }

        /// <summary>
        /// Runs a query over this list: the query's text is written to the context's Log, the list's
        /// items are read and mapped, and the query runs over the mapped entities.
        /// </summary>
        object IEntitySource.Execute(Expression expression, bool sequence)
        {
            expression = new QueryRewriter(this, null).Visit(expression);
            // The log receives the text of the LINQ expression here, whereas the real DataContext
            // writes the CAML query it sends to SharePoint.
            if (context.Log != null)
                context.Log.WriteLine(expression.ToString());
            SPList list = new SPSite(context.Web).OpenWeb().Lists.TryGetList(listName);
            // This stub reads every item of the list and runs the query in memory over the mapped
            // entities; the real provider translates the query to CAML and SharePoint runs it.
            IQueryable<TEntity> entities = list.Items.Select(i => (TEntity)EntityMapper.Map(typeof(TEntity), i)).ToList().AsQueryable();
            expression = new QueryRewriter(this, Expression.Constant(entities, typeof(IQueryable<TEntity>))).Visit(expression);
            return sequence ? entities.Provider.CreateQuery(expression) : entities.Provider.Execute(expression);
        }
    }

    public class EntityQuery<T> : IOrderedQueryable<T>, IQueryProvider
    {
        private readonly IEntitySource source;

        internal EntityQuery(IEntitySource source, Expression expression)
        {
            this.source = source ?? (IEntitySource)this;
            Expression = expression ?? Expression.Constant(this);
        }

        public Expression Expression { get; private set; }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public IQueryProvider Provider
        {
            get { return this; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)source.Execute(Expression, true)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new EntityQuery<TElement>(source, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            throw new NotSupportedException();
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)source.Execute(expression, false);
        }

        public object Execute(Expression expression)
        {
            return source.Execute(expression, false);
        }
    }

    /// <summary>
    /// Puts the values of captured variables in place of the variables, so the query's text shows
    /// the values it runs with, and the mapped entities, when given, in place of the list.
    /// </summary>
    internal class QueryRewriter : ExpressionVisitor
    {
        private readonly object list;
        private readonly Expression entities;

        internal QueryRewriter(object list, Expression entities)
        {
            this.list = list;
            this.entities = entities;
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            return node.Value == list && entities != null ? entities : node;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            ConstantExpression target = node.Expression as ConstantExpression;
            if (target != null && target.Value != list)
                return Expression.Constant(Expression.Lambda(node).Compile().DynamicInvoke(), node.Type);
            return base.VisitMember(node);
        }
    }

    internal static class EntityMapper
    {
        internal static IEnumerable<KeyValuePair<ColumnAttribute, FieldInfo>> Columns(Type entityType)
        {
            for (Type type = entityType; type != null; type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    ColumnAttribute column = (ColumnAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnAttribute));
                    if (column != null)
                        yield return new KeyValuePair<ColumnAttribute, FieldInfo>(column, type.GetField(column.Storage, BindingFlags.NonPublic | BindingFlags.Instance));
                }
            }
        }

        internal static object Map(Type entityType, SPListItem item)
        {
            object entity = Activator.CreateInstance(entityType);
            foreach (KeyValuePair<ColumnAttribute, FieldInfo> column in Columns(entityType))
            {
                column.Value.SetValue(entity, FromText((string)item.Element.Element(column.Key.Name), column.Value.FieldType, column.Key));
            }
            ICustomMapping mapping = entity as ICustomMapping;
            if (mapping != null)
                mapping.MapFrom(item);
            ((ITrackEntityState)entity).EntityState = EntityState.Unchanged;
            return entity;
        }

        /// <summary>
        /// A user or lookup value is stored as "id;#value"; a choice as its choice value.
        /// </summary>
        private static object FromText(string text, Type type, ColumnAttribute column)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            int separator = text.IndexOf(";#", StringComparison.Ordinal);
            if (column.IsLookupId)
                text = text.Substring(0, separator);
            else if (column.IsLookupValue && separator >= 0)
                text = text.Substring(separator + 2);
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => ChoiceValue(f) == text).Select(f => f.GetValue(null)).FirstOrDefault();
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        internal static object ToChoice(object value)
        {
            return value is Enum ? ChoiceValue(value.GetType().GetField(value.ToString())) : value;
        }

        private static string ChoiceValue(FieldInfo field)
        {
            ChoiceAttribute choice = (ChoiceAttribute)Attribute.GetCustomAttribute(field, typeof(ChoiceAttribute));
            return choice == null ? null : choice.Value;
        }
    }
}

// Stand-in for LINQ to SharePoint's mapping attributes and change-tracking interfaces
// (Microsoft.SharePoint.Linq).
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Linq
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ListAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentTypeAttribute : Attribute
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string List { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DerivedEntityClassAttribute : Attribute
    {
        public Type Type { get; set; }
    }

    /// <summary>
    /// Maps a property to a list column, through the field named by Storage.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public string Name { get; set; }

        public string Storage { get; set; }

        public string FieldType { get; set; }

        public bool ReadOnly { get; set; }

        public bool Required { get; set; }

        public bool IsLookupId { get; set; }

        public bool IsLookupValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ChoiceAttribute : Attribute
    {
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomMappingAttribute : Attribute
    {
        public string[] Columns { get; set; }
    }

    /// <summary>
    /// Maps the columns that the column attributes can't: MapFrom reads them from the SPListItem,
    /// MapTo writes them to it.
    /// </summary>
    public interface ICustomMapping
    {
        void MapFrom(object listItem);

        void MapTo(object listItem);
    }

    public enum EntityState
    {
        Unchanged,
        ToBeInserted,
        ToBeUpdated,
        ToBeDeleted,
        Deleted,
        ToBeRecycled,
        Recycled
    }

    public interface ITrackEntityState
    {
        EntityState EntityState { get; set; }
    }

    public interface ITrackOriginalValues
    {
        IDictionary<string, object> OriginalValues { get; }
    }
}

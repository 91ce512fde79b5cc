/*
 * Provides the data context and the root entity class for the LINQ to SharePoint mapping.
 * KBaseDataContext opens a site by URL and hands out typed lists for the Articles and Log lists.
 * Item is the base of every entity: it maps the ID, version, folder path and Title columns, and
 * implements the change-tracking interfaces. Derived setters call OnPropertyChanging before they
 * assign a value, which records the first original value of each property and raises
 * PropertyChanging; they call OnPropertyChanged after the assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.SharePoint.Linq;

namespace BRARETIA.KBase.Data
{
    #region <Data Context>

    public partial class KBaseDataContext : DataContext
    {
        /// <summary>
        /// requestUrl is the web URL the lists are read from. KBArticleDetails passes
        /// SPContext.Current.Web.Url and disposes the context when the part is disposed.
        /// </summary>
        public KBaseDataContext(string requestUrl)
            : base(requestUrl)
        { }

        [ListAttribute(Name = "Articles")]
        public EntityList<Article> Articles
        {
            get
            {
                // The list name passed here matches the ListAttribute name and the List on
                // Article's ContentType attribute, "Articles".
                return base.GetList<Article>("Articles");
            }
        }

        [ListAttribute(Name = "Log")]
        public EntityList<ProgramLog> ProgramLog
        {
            get
            {
                // Reads the list titled Log, although the property is named ProgramLog.
                return base.GetList<ProgramLog>("Log");
            }
        }
    }
    #endregion

    #region <Base Content Types>

    [ContentType(Id = "0x01", Name = "Item")]
    [DerivedEntityClass(Type = typeof(KBaseArticle))]
    [DerivedEntityClass(Type = typeof(KBaseProgramLog))]
    public partial class Item : ITrackEntityState, ITrackOriginalValues, INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Item Members

        private int? _id;

        private int? _version;

        private string _path;

        /// <summary>
        /// Reachable only through ITrackEntityState; it holds the enum's default value until
        /// something assigns it.
        /// </summary>
        EntityState _entityState;

        IDictionary<string, object> _originalValues;

        /// <summary>
        /// Created lazily, either here or in OnPropertyChanging, whichever runs first. Both use the
        /// same field, so the dictionary seen through this interface is the one the setters fill.
        /// </summary>
        IDictionary<string, object> ITrackOriginalValues.OriginalValues
        {
            get
            {
                if (null == this._originalValues)
                {
                    this._originalValues = new Dictionary<string, object>();
                }
                return this._originalValues;
            }
        }

        EntityState ITrackEntityState.EntityState
        {
            get
            {
                return _entityState;
            }
            set
            {
                // Assigning the current state is ignored. Unlike the column setters, a state
                // change raises no events and records no original value.
                if (value != this._entityState)
                {
                    this._entityState = value;
                }
            }
        }

        #endregion

        public Item() { }

        #region Item Properties

        [ColumnAttribute(ReadOnly = true, FieldType = "Counter", Name = "ID", Storage = "_id")]
        public int? Id
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((value != this._id))
                {
                    this.OnPropertyChanging("Id", this._id);
                    this._id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }
        
        //Version is required for updates
        [ColumnAttribute(ReadOnly = true, FieldType = "Integer", Name = "owshiddenversion", Storage = "_version")]
        public int? Version
        {
            get
            {
                return this._version;
            }
            set
            {
                if ((value != this._version))
                {
                    this.OnPropertyChanging("Version", this._version);
                    this._version = value;
                    this.OnPropertyChanged("Version");
                }
            }
        }

        /// <summary>
        /// IsLookupValue reads the display value of the FileDirRef lookup, the item's folder path,
        /// not its id.
        /// </summary>
        [ColumnAttribute(IsLookupValue = true, ReadOnly = true, FieldType = "Lookup", Name = "FileDirRef", Storage = "_path")]
        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                if ((value != this._path))
                {
                    this.OnPropertyChanging("Path", this._path);
                    this._path = value;
                    this.OnPropertyChanged("Path");
                }
            }
        }

        private string _title;

        /// <summary>
        /// Virtual so that a derived entity can override the Title mapping. Title is marked
        /// Required, while Id, Version and Path are read-only.
        /// </summary>
        [ColumnAttribute(Required = true, FieldType = "Text", Name = "Title", Storage = "_title")]
        public virtual string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if ((value != this._title))
                {
                    this.OnPropertyChanging("Title", this._title);
                    this._title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if ((null != this.PropertyChanged))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnPropertyChanging(string propertyName, object value)
        {
            if ((null == this._originalValues))
            {
                this._originalValues = new Dictionary<string, object>();
            }
            // Only the first old value per property name is kept. For Title changed from "A" to
            // "B" to "C", the dictionary holds Title = "A", the value before any change.
            if ((_originalValues.ContainsKey(propertyName) == false))
            {
                _originalValues.Add(propertyName, value);
            }
            if ((null != this.PropertyChanging))
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
    
    #endregion
}

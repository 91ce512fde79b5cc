/*
 * Maps two SharePoint content types, and their list-bound subtypes, onto entity classes for LINQ
 * to SharePoint. KBaseArticle and KBaseProgramLog extend Item, and Article and ProgramLog each add
 * the name of the list they are read from. Each ColumnAttribute ties a property to a field's
 * internal name and names the private field that stores its value. Every setter follows the same
 * order: compare with the stored value, call Item.OnPropertyChanging with the old value, assign,
 * then call OnPropertyChanged. This order lets Item keep the first original value of each property
 * and notify any listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.SharePoint.Linq;

namespace BRARETIA.KBase.Data
{
    #region <Content Types>

    [ContentType(Id = "0x0100295E46F52BD74CA4ABC1CC72DB67D442", Name = "KBase Article")]
    [DerivedEntityClass(Type = typeof(Article))]
    public partial class KBaseArticle : Item
    {
        /// <summary>
        /// Backs ID. It is a separate field from Item's _id, so assigning ID leaves Item.Id
        /// unchanged even though both properties name the ID column.
        /// </summary>
        private int? _iD;

        private string _summary;

        private string _content;

        private string _keywords;

        private System.Nullable<System.DateTime> _created;

        /// <summary>
        /// Nullable so that an article with no category chosen maps to null; KBArticleDetails then
        /// shows an empty category label.
        /// </summary>
        private KBCategory? _kBCategory;

        private Status? _status;

        /// <summary>
        /// This field and _createdBy are both filled from the same Author user field: this one
        /// holds the user's lookup id, and _createdBy holds the lookup display value.
        /// </summary>
        private int? _createdById;

        private string _createdBy;

        public KBaseArticle() { }

        #region Article Properties
        /// <summary>
        /// A read-only Counter column whose value is assigned by the list. KBArticleDetails filters
        /// the Articles list on this property to find the article whose ID is given in the query
        /// string.
        /// </summary>
        [ColumnAttribute(ReadOnly = true, FieldType = "Counter", Name = "ID", Storage = "_iD")]
        public int? ID
        {
            get
            {
                return this._iD;
            }
            set
            {
                // Skipping equal values means that assigning the current value raises no events
                // and records no original value; for nullable types, null compared with null
                // counts as equal here.
                if ((value != this._iD))
                {
                    this.OnPropertyChanging("ID", this._iD);
                    this._iD = value;
                    this.OnPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// A Note column, so it holds multi-line text; KBArticleDetails encodes it with simple text
        /// formatting allowed, unlike the plain Text fields.
        /// </summary>
        [ColumnAttribute(FieldType = "Note", Name = "KBSummary", Storage = "_summary")]
        public string Summary
        {
            get
            {
                return this._summary;
            }
            set
            {
                if ((value != this._summary))
                {
                    // This call runs before the assignment because it passes the old value.
                    // Changing Summary from "a" to "b" records "a" as Summary's original value; a
                    // later change to "c" keeps "a", because Item stores only the first value.
                    this.OnPropertyChanging("Summary", this._summary);
                    this._summary = value;
                    this.OnPropertyChanged("Summary");
                }
            }
        }

        [ColumnAttribute(FieldType = "Note", Name = "KBContent", Storage = "_content")]
        public string Content
        {
            get
            {
                return this._content;
            }
            set
            {
                if ((value != this._content))
                {
                    this.OnPropertyChanging("Content", this._content);
                    this._content = value;
                    this.OnPropertyChanged("Content");
                }
            }
        }

        [ColumnAttribute(FieldType = "Text", Name = "KBKeywords", Storage = "_keywords")]
        public string Keywords
        {
            get
            {
                return this._keywords;
            }
            set
            {
                if ((value != this._keywords))
                {
                    this.OnPropertyChanging("Keywords", this._keywords);
                    this._keywords = value;
                    this.OnPropertyChanged("Keywords");
                }
            }
        }

        /// <summary>
        /// Read-only, so the list supplies the creation time rather than the code.
        /// </summary>
        [ColumnAttribute(ReadOnly = true, FieldType = "DateTime", Name = "Created", Storage = "_created")]
        public System.Nullable<System.DateTime> Created
        {
            get
            {
                return this._created;
            }
            set
            {
                if ((value != this._created))
                {
                    this.OnPropertyChanging("Created", this._created);
                    this._created = value;
                    this.OnPropertyChanged("Created");
                }
            }
        }

        /// <summary>
        /// The Choice field's internal name is KBCategoryChoice, not the property name, and its
        /// value is exposed as the KBCategory enum.
        /// </summary>
        [ColumnAttribute(FieldType = "Choice", Name = "KBCategoryChoice", Storage = "_kBCategory")]
        public KBCategory? KBCategory
        {
            get
            {
                return this._kBCategory;
            }
            set
            {
                if ((value != this._kBCategory))
                {
                    this.OnPropertyChanging("KBCategory", this._kBCategory);
                    this._kBCategory = value;
                    this.OnPropertyChanged("KBCategory");
                }
            }
        }

        /// <summary>
        /// The internal name KBStatus matches Constants.Article.StatusFieldName. The column is
        /// marked Required, and its choice value is exposed as the Status enum.
        /// </summary>
        [ColumnAttribute(Required = true, FieldType = "Choice", Name = "KBStatus", Storage = "_status")]
        public Status? Status
        {
            get
            {
                return this._status;
            }
            set
            {
                if ((value != this._status))
                {
                    this.OnPropertyChanging("Status", this._status);
                    this._status = value;
                    this.OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// IsLookupId selects the numeric user id of the Author field, while CreatedBy below reads
        /// the same field's display value through IsLookupValue.
        /// </summary>
        [ColumnAttribute(IsLookupId = true, ReadOnly = true, FieldType = "User", Name = "Author", Storage = "_createdById")]
        public int? CreatedById
        {
            get
            {
                return this._createdById;
            }
            set
            {
                if ((value != this._createdById))
                {
                    this.OnPropertyChanging("CreatedById", this._createdById);
                    this._createdById = value;
                    this.OnPropertyChanged("CreatedById");
                }
            }
        }

        [ColumnAttribute(IsLookupValue = true, ReadOnly = true, FieldType = "User", Name = "Author", Storage = "_createdBy")]
        public string CreatedBy
        {
            get
            {
                return this._createdBy;
            }
            set
            {
                if ((value != this._createdBy))
                {
                    this.OnPropertyChanging("CreatedBy", this._createdBy);
                    this._createdBy = value;
                    this.OnPropertyChanged("CreatedBy");
                }
            }
        }
        #endregion
    }

    [ContentType(Id = "0x010049C4B25C8EAB434A8C81B5A220526959", Name = "KBase Program Log")]
    [DerivedEntityClass(Type = typeof(ProgramLog))]
    public partial class KBaseProgramLog : Item
    {
        private string _severity;

        private string _class;

        private string _method;

        private string _message;

        private System.Nullable<System.DateTime> _created;

        public KBaseProgramLog() { }

        #region ProgramLog Propeties
        /// <summary>
        /// Severity is free text, not an enum, so any string can be stored; it is the only column
        /// of the log entry marked Required.
        /// </summary>
        [ColumnAttribute(Required = true, FieldType = "Text", Name = "LogSeverity", Storage = "_severity")]
        public string Severity
        {
            get
            {
                return this._severity;
            }
            set
            {
                if ((value != this._severity))
                {
                    this.OnPropertyChanging("Severity", this._severity);
                    this._severity = value;
                    this.OnPropertyChanged("Severity");
                }
            }
        }

        /// <summary>
        /// LogClass and LogMethod are optional Text columns, unlike Severity.
        /// </summary>
        [ColumnAttribute(FieldType = "Text", Name = "LogClass", Storage = "_class")]
        public string Class
        {
            get
            {
                return this._class;
            }
            set
            {
                if ((value != this._class))
                {
                    this.OnPropertyChanging("Class", this._class);
                    this._class = value;
                    this.OnPropertyChanged("Class");
                }
            }
        }

        [ColumnAttribute(FieldType = "Text", Name = "LogMethod", Storage = "_method")]
        public string Method
        {
            get
            {
                return this._method;
            }
            set
            {
                if ((value != this._method))
                {
                    this.OnPropertyChanging("Method", this._method);
                    this._method = value;
                    this.OnPropertyChanged("Method");
                }
            }
        }

        /// <summary>
        /// A Note column, so Message can hold multi-line text longer than the Text columns above.
        /// </summary>
        [ColumnAttribute(FieldType = "Note", Name = "LogMessage", Storage = "_message")]
        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                if ((value != this._message))
                {
                    this.OnPropertyChanging("Message", this._message);
                    this._message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// The same read-only Created mapping as on KBaseArticle, kept in its own field because the
        /// two classes share only Item.
        /// </summary>
        [ColumnAttribute(ReadOnly = true, FieldType = "DateTime", Name = "Created", Storage = "_created")]
        public System.Nullable<System.DateTime> Created
        {
            get
            {
                return this._created;
            }
            set
            {
                if ((value != this._created))
                {
                    this.OnPropertyChanging("Created", this._created);
                    this._created = value;
                    this.OnPropertyChanged("Created");
                }
            }
        }
        #endregion
    }


    #endregion

    #region <List Subtype Content Types>

    [ContentType(Id = "0x0100295E46F52BD74CA4ABC1CC72DB67D442", Name = "KBase Article", List = "Articles")]
    public partial class Article : KBaseArticle
    {
        /// <summary>
        /// Backs ApprovalStatus, the list's _ModerationStatus column. It exists only on the
        /// list-bound Article, not on KBaseArticle.
        /// </summary>
        private string _approvalStatus;

        /// <summary>
        /// Article repeats KBaseArticle's content type Id and adds List = "Articles", the same name
        /// used by KBaseDataContext.Articles and Constants.Configuration.ArticleListName.
        /// </summary>
        public Article() { }

        #region Article List Properties
        /// <summary>
        /// A read-only ModStat column. Its setter still records an original value and raises
        /// events, like the other setters.
        /// </summary>
        [ColumnAttribute(ReadOnly = true, Required = true, FieldType = "ModStat", Name = "_ModerationStatus", Storage = "_approvalStatus")]
        public string ApprovalStatus
        {
            get
            {
                return this._approvalStatus;
            }
            set
            {
                if ((value != this._approvalStatus))
                {
                    this.OnPropertyChanging("ApprovalStatus", this._approvalStatus);
                    this._approvalStatus = value;
                    this.OnPropertyChanged("ApprovalStatus");
                }
            }
        }
        #endregion
    }

    [ContentType(Id = "0x010049C4B25C8EAB434A8C81B5A220526959", Name = "KBase Program Log", List = "Log")]
    public partial class ProgramLog : KBaseProgramLog
    {
        /// <summary>
        /// Adds no columns; only its List = "Log" binding differs from KBaseProgramLog, matching
        /// KBaseDataContext.ProgramLog and Constants.Configuration.LogListName.
        /// </summary>
        public ProgramLog() { }
    }
    #endregion
}

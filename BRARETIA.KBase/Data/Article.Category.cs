using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Linq;
using BRARETIA.KBase.Core;

namespace BRARETIA.KBase.Data
{
    /// <summary>
    /// LINQ to SharePoint can't map the taxonomy Category column, so it is mapped here by hand.
    /// </summary>
    public partial class Article : ICustomMapping
    {
        /// <summary>
        /// A TaxonomyFieldValue when the article has a category, else null.
        /// </summary>
        private object _category;

        public object Category
        {
            get
            {
                return this._category;
            }
            set
            {
                if ((value != this._category))
                {
                    this.OnPropertyChanging("Category", this._category);
                    this._category = value;
                    this.OnPropertyChanged("Category");
                }
            }
        }

        [CustomMapping(Columns = new String[] { Constants.Article.CategoryFieldName })]
        public void MapFrom(object listItem)
        {
            SPListItem item = (SPListItem)listItem;
            this.Category = item[Constants.Article.CategoryFieldName];
        }

        public void MapTo(object listItem)
        {
            SPListItem item = (SPListItem)listItem;
            item[Constants.Article.CategoryFieldName] = this.Category;
        }
    }
}

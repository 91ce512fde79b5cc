/*
 * Article status values; only Draft and Final carry Choice attributes mapping them to SharePoint
 * choice text.
 */
using Microsoft.SharePoint.Linq;
using Microsoft.SharePoint.Taxonomy;

namespace BRARETIA.KBase.Data
{
    public enum Status
    {
        None = 0,
        Invalid = 1,
        [Microsoft.SharePoint.Linq.Choice(Value = "Draft")]
        Draft = 2,
        [Microsoft.SharePoint.Linq.Choice(Value = "Final")]
        Final = 4
    }
}

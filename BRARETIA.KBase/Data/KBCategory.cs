using Microsoft.SharePoint.Linq;

namespace BRARETIA.KBase.Data
{
    /// <summary>
    /// The choice values of the KBCategoryChoice column. None and Invalid have no choice value and
    /// are not stored.
    /// </summary>
    public enum KBCategory
    {
        None = 0,
        Invalid = 1,
        [Microsoft.SharePoint.Linq.Choice(Value = "General")]
        General = 2,
        [Microsoft.SharePoint.Linq.Choice(Value = "How To")]
        HowTo = 4,
        [Microsoft.SharePoint.Linq.Choice(Value = "Troubleshooting")]
        Troubleshooting = 8
    }
}

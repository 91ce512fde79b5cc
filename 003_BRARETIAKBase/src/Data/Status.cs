namespace BRARETIA.KBase.Data
{
    using Microsoft.SharePoint.Linq;
    using Microsoft.SharePoint.Taxonomy;

    public enum Status
    {
        None,
        Invalid,
        [ChoiceAttribute(Value = "Draft")]
        Draft,
        [ChoiceAttribute(Value = "Final")]
        Final = 4
    }
}

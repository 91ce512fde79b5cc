/*
 * Handles list item updates by checking two things: whether the item's status field, as given in
 * AfterProperties, equals Final, and whether its moderation status is Approved. It then writes an
 * INFO entry saying which case applies. A SPListLogger on the event's web is created for each
 * event and disposed when the handler ends. Any exception while reading the properties, such as a
 * missing status value, is logged as ERR instead of propagating.
 */
namespace BRARETIA.KBase.Receivers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using BRARETIA.KBase.Core;

    /// <summary>
    /// List Item Events
    /// </summary>
    [Guid("4AF53918-101F-466F-A4DD-926F2010F117")]    
    public class PublishArticleEventReceiver : SPItemEventReceiver
    {
        string className = "BRARETIA.KBase.Receivers.PublishArticleEventReceiver";
        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            string method = "ItemUpdated";
            using (SPListLogger logger = new SPListLogger(properties.Web))
            {
                try
                {
                    // Calling ToString on a missing AfterProperties value throws, which lands in
                    // the catch below.
                    string articleStatus = properties.AfterProperties[Constants.Article.StatusFieldName].ToString();
                    SPModerationStatusType approvalStatus = properties.ListItem.ModerationInformation.Status;
                    if ((articleStatus == Data.Status.Final.ToString()) && (approvalStatus == SPModerationStatusType.Approved))
                    {
                        logger.WriteLogEntry(LogSeverity.INFO, className, method, "Article is FINAL and APPROVED");
                    }
                    else
                    {
                        logger.WriteLogEntry(LogSeverity.INFO, className, method, "Article is not FINAL and APPROVED");
                    }
                }
                catch(Exception ex)
                {
                    logger.WriteLogEntry(LogSeverity.ERR, className, method, "Error occured", ex);
                }
            }
        }
    }
}

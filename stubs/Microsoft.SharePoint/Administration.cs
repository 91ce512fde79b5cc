// Stand-in for SharePoint's web application settings and claims decoding
// (Microsoft.SharePoint.Administration). Sign-in is not rebuilt: the content file says whether
// claims authentication is on.
using System;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        public bool UseClaimsAuthentication { get; internal set; }
    }
}

namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaimProviderManager
    {
        private static readonly Regex EncodedClaim = new Regex(@"^[ic]:0[^|]*\|(.+)$");

        public static SPClaimProviderManager Local
        {
            get { return new SPClaimProviderManager(); }
        }

        /// <summary>
        /// Decodes an encoded claim such as "i:0#.w|contoso\jdoe"; its value is the part after '|'.
        /// </summary>
        public SPClaim DecodeClaim(string encodedClaim)
        {
            Match match = EncodedClaim.Match(encodedClaim ?? string.Empty);
            if (!match.Success)
                throw new ArgumentException("Not an encoded claim: " + encodedClaim);
            return new SPClaim { Value = match.Groups[1].Value };
        }
    }

    public class SPClaim
    {
        public string Value { get; internal set; }
    }
}

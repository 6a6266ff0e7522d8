/*
 * Pulls four identity values out of a claim set and builds fallback chains for a caller identity
 * and a display name. The constructor scans the claims once, keeping each of four claim types. It
 * then throws if either derived property comes out null or empty.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Belverel.Console.Web.Library
{
    public class ClaimsHelper
    {
        public string AppIdentifier { get; private set; }

        public string ObjectIdentifier { get; private set; }

        public string NameIdentifier { get; private set; }

        public string Name { get; private set; }

        public string Identity
        {
            // Fallback order puts the app id first, so a token carrying both appid and
            // objectidentifier resolves to the app id.
            get { return AppIdentifier ?? ObjectIdentifier ?? NameIdentifier ?? Name; }
        }

        public string IdentityName
        {
            // Prefers the name claim; a set holding only an appid claim gives the app id here too.
            get { return Name ?? Identity; }
        }

        public ClaimsHelper(System.Collections.Generic.IEnumerable<Claim> claims)
        {
            if (claims == null)
            {
                throw new System.ArgumentNullException("claims");
            }

            // walk through all claims in the claim set, and store only the ones we need.
            foreach (var claim in claims)
            {
                // A later claim of the same type overwrites an earlier one, so the last match
                // wins.
                if (claim.Type == @"appid")
                {
                    AppIdentifier = claim.Value;
                }

                if (claim.Type == @"http://schemas.microsoft.com/identity/claims/objectidentifier")
                {
                    ObjectIdentifier = claim.Value;
                }

                if (claim.Type == @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                {
                    NameIdentifier = claim.Value;
                }

                if (claim.Type == @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")
                {
                    Name = claim.Value;
                }
            }

            // The ?? chain skips only nulls, so an empty appid value yields an empty Identity and
            // throws even when other identifiers are present.
            if (string.IsNullOrEmpty(Identity))
            {
                throw new ArgumentNullException(@"Identity");
            }

            // Can still fail after Identity passes: a name claim that is present but empty makes
            // IdentityName empty.
            if (string.IsNullOrEmpty(IdentityName))
            {
                throw new ArgumentNullException(@"IdentityName");
            }
        }
    }
}

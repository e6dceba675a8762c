// Stand-in for the Facebook SDK for Unity: the access token of the signed-in local user.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public class AccessToken
    {
        public AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = (permissions ?? Enumerable.Empty<string>()).ToList();
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }
}

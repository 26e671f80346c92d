// Stand-in for the AuthAnvil password server and its service client, which cannot be had: it
// serves the credentials of a local data file (see passwordserver.xml) that the service URL names
// as a path or file:// URL, and never makes a network call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AuthAnvil.PasswordServer
{
    /// <summary>
    /// Lists the credentials that an account may see.
    /// </summary>
    public class PasswordServerClient
    {
        private readonly string path;

        public PasswordServerClient(string serviceUrl)
        {
            this.path = Uri.TryCreate(serviceUrl, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : serviceUrl;
        }

        /// <summary>
        /// The credentials of the organisation under the list mode, for an account that exists in
        /// the organisation with that passcode; any other account is refused.
        /// </summary>
        public List<PasswordServerCredential> GetCredentials(int organizationId, string user, string passcode, string listMode)
        {
            var data = XDocument.Load(this.path).Root;
            if (!data.Elements("Account").Any(account => (int)account.Attribute("Organization") == organizationId && (string)account.Attribute("User") == user && (string)account.Attribute("Passcode") == passcode))
            {
                throw new UnauthorizedAccessException("The organization, user or passcode is not valid.");
            }

            return data.Elements("Credential")
                .Where(credential => (int)credential.Attribute("Organization") == organizationId && (string)credential.Attribute("ListMode") == listMode)
                .Select(credential => new PasswordServerCredential { Id = (string)credential.Attribute("Id"), Name = (string)credential.Attribute("Name") })
                .ToList();
        }
    }

    public class PasswordServerCredential
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

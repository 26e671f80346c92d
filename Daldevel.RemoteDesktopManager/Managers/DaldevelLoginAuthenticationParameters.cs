/*
 * Groups the settings for an OpenID Connect login as plain settable properties; nothing here
 * validates them or gives them defaults.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class DaldevelLoginAuthenticationParameters
    {
        public string Authority { get; set; }

        public string ClientID { get; set; }

        public string RedirectUri { get; set; }
     
        /// <summary>
        /// An array, so each scope is held as a separate entry.
        /// </summary>
        public string[] Scope { get; set; }
    }
}

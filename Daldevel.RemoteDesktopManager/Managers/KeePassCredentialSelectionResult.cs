/*
 * Groups a KeePass account, custom credentials and a flag; no code here keeps the flag consistent
 * with which of them is set.
 */
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class KeePassCredentialSelectionResult
    {
        public KeePassAccount KeePassAccount { get; set; }
        public CredentialInfo CustomCredentials { get; set; }
        public bool IsCustomCredentials { get; set; }
    }
}

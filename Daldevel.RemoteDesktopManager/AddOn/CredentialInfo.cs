/*
 * Declares CredentialInfo in RemoteDesktopManager.AddOn, a class that declares no members.
 */
namespace RemoteDesktopManager.AddOn
{
    public class CredentialInfo
    {
    }
}

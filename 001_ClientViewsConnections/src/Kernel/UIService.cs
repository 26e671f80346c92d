using Client.Helpers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Dialogs of the program's services that the views call.
    /// </summary>
    public static class UIService
    {
        public static int GeneratePort(int[] exclude)
        {
            return UIManager.GeneratePort(exclude);
        }
    }
}

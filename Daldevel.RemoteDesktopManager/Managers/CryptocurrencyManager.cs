using System;
using NBitcoin;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CryptocurrencyManager
    {
        /// <summary>
        /// Whether the key is a Bitcoin private key in Wallet Import Format (checksum included);
        /// false for an empty or malformed key.
        /// </summary>
        public static bool IsWIFKey(string key)
        {
            try
            {
                Network.Parse<BitcoinSecret>(key, Network.Main);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}

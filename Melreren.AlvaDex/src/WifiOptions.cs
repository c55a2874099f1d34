/*
 * Enumerates four Wi-Fi handling modes, with NoManagedWifi as the default zero value.
 */
namespace Melreren.AlvaDex
{
    public enum WifiOptions { NoManagedWifi, DisableWifi, DisconnectAll, SSIDToManage };
}

/*
 * Pairs a Wi-Fi handling option with an SSID as two data members.
 */
using System.Runtime.Serialization;

namespace Melreren.AlvaDex
{
    public class WiFiInfo
    {
        [DataMember]
        public WifiOptions WifiOption { get; set; }

        [DataMember]
        public string Ssid { get; set; }
    }
}

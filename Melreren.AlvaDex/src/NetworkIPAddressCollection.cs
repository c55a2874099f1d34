using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Represents a collection of address ranges.
    /// Default initializes to nothing.
    /// </summary>
    public class NetworkIPAddressCollection
    {
        int addressCount;

        public List<NetworkIPAddress> Addresses { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool ContainsUnmaskedZeroTerminatedAddress { get; private set; }

        public int Count
        {
            get { return addressCount;}
            private set { this.addressCount = value; }
        }
        public int FirstErrorItem { get; private set; }

        public NetworkIPAddressCollection(string stringRepresentation)
        {
            ContainsUnmaskedZeroTerminatedAddress = false;
            Addresses = new List<NetworkIPAddress>();
            ErrorMessage = null;
            FirstErrorItem = 0;
            if (stringRepresentation != null)
            {
                // Both comma and semicolon separate entries, so a user may mix them in one string.
                string[] components = stringRepresentation.Split(new char[] { ',', ';'});
                // Count is the number of parts in the input, not the number parsed; after an error
                // Addresses may hold fewer items.
                Count = components.Length;
                for (int i = 0; i < components.Length; i++)
                {
                    string componentError;
                    NetworkIPAddress address = NetworkIPAddress.FromStringRepresentation(components[i], out componentError);
                    if (!Utilities.IsEmpty(componentError))
                    {
                        ErrorMessage = componentError;
                        // FirstErrorItem is 1-based so 0 can mean no error; parsing stops at the
                        // first bad entry.
                        FirstErrorItem = i +1;
                        break;
                    }
                    Addresses.Add(address);
                    if (!ContainsUnmaskedZeroTerminatedAddress)
                    {
                        // Flags a single address ending in zero, which the user may have meant as
                        // a range.
                        if (address.Address[address.Address.Length - 1] == 0x00 &&
                            address.MaskLength == address.AddressLength)
                            ContainsUnmaskedZeroTerminatedAddress = true;
                    }
                }
            }
            else
                Count = 0;
        }


        /// <summary>
        /// return true if any address matches this IPAddress
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool Matches(IPAddress ipAddress)
        {
            // although usually identified with other ranges, IPV6 can really only be compared agains another IPV6 address, so
            // get this one done first
            bool isV6 = ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;

            // otherwise, try to match this address. We have parsed it pretty much the same way as PSS does, so this is
            // a pretty good indicator that this address range will match when used in a profile
            bool foundMatch = false;
            foreach (NetworkIPAddress range in this.Addresses)
            {
                // Entries of the other family are skipped, so an IPv4 query never matches an IPv6
                // range.
                if (range.V6 == isV6)
                {
                    byte[] maskedBytes = ipAddress.GetAddressBytes();
                    // The candidate is masked to the range's prefix and compared with the stored
                    // range start, which is kept masked with zeros.
                    NetworkIPAddress.MaskAnAddress(maskedBytes, range.MaskLength, false);
                    if (range.Address.SequenceEqual(maskedBytes))
                    {
                        foundMatch = true;
                        break;
                    }
                }
            }
            return foundMatch;
        }
    }
}

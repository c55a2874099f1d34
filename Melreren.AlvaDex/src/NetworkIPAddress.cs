using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Represents an IPV4 or IPV6 network address.
    /// The Bytes array holds the address as 4 or 16 bytes.
    /// If MaskLength is less than the length of the bytes array, it
    /// denotes a range of addresses with a shared prefix.
    /// 
    /// This object can represent a single IP4 or IPV6 address, or a range of network addresses 
    /// with in either of the IPV6 or IPV4 addressing systems.
    /// 
    /// We use a byte array rather than an integer representation to keep the same code usable for
    /// both IPV4 and IPV6 addresses.
    /// </summary>
    public class NetworkIPAddress
    {
        public NetworkIPAddress() { }

        /// <summary>
        /// Initialize to without a mask, i.e correpsonding to a specific machine
        /// instead of a range of machines.
        /// </summary>
        /// <param name="address">The address of a specific machine</param>
        public NetworkIPAddress(IPAddress address)
        {
            // The mask is set to the full bit length, so this instance stands for exactly one
            // address and ToString prints no "/n" suffix.
            Address = address.GetAddressBytes();
            MaskLength = AddressLength;
        }

        /// <summary>
        /// Determine wether the address if V6.
        /// This is penciled-in to just check the length,
        /// </summary>
        public bool V6
        {
            get
            {
                // Any other length, including a null Address, counts as IPv4, so an empty instance
                // reports V6 as false.
                return this.Address != null && this.Address.Length == 16;
            }
        }

        /// <summary>
        /// The bytes of the Address.
        /// </summary>
        public byte[] Address { get; set; }

        /// <summary>
        /// denots how many left most bits of the address are the same for all machines in this range
        /// </summary>
        public int MaskLength { get; set; }

        public int AddressLength
        {
            get
            {
                // Length in bits, not bytes: 32 for IPv4, 128 for IPv6, and 0 when no address is
                // set.
                return Address == null ? 0 : Address.Length * 8;
            }
        }

        /// <summary>
        /// Mask the address to the current mask.
        /// </summary>
        /// <param name="maskLength">the number of bits that should be fixed</param>
        public void MaskTo(int maskLength)
        {
           // Clears in place every bit right of maskLength; Address is modified directly, not
           // copied.
           MaskAnAddress(Address, maskLength, false);
        }

        /// <summary>
        /// Mask a byte array representation to a set number of bits
        /// </summary>
        /// <param name="address"></param>
        /// <param name="maskLength">The number of bits to be masked</param>
        /// <param name="fillWithOnes">True to replace maksed values with ones, false to replace with zeros</param>
        public static void MaskAnAddress(byte[] address, int maskLength, bool fillWithOnes)
        {
            int nBitsInAddress = address.Length * 8; // 8 bits per byte
            // A mask equal to or longer than the address leaves every byte untouched, so a
            // full-length mask is a no-op rather than an index past the end.
            if (maskLength < nBitsInAddress) // no need to mask if the mask is all 1's
            {
                // Worked example: maskLength 20 gives n = 2 and remainder = 4, so bytes 0 and 1
                // are kept whole, byte 2 keeps its top 4 bits and byte 3 is filled.
                int n = maskLength / 8; // the number of whole bytes that are kept from the left
                int remainder = maskLength % 8; // only bits remaining to be masked in the next byte
                int i = n;
                if (remainder != 0)
                {
                    if (fillWithOnes)
                        address[i] = Utilities.MaskByteInverted(address[i], remainder);
                    else
                        address[i] = Utilities.MaskByte(address[i], remainder);
                    // The partially masked byte is done, so filling starts at the byte after it;
                    // with a zero remainder it starts at byte n itself.
                    i++;
                }
                // fill the remaining bytes from left to right
                for (int j = i; j < address.Length; j++)
                {
                    if (fillWithOnes)
                        address[j] = 0xff;
                    else
                        address[j] = 0x00;
                }
            }
        }


        /// <summary>
        /// Given a mask length, this returns an IP address such that
        /// all of the bits to the right of the mask length are turned
        /// on(1)
        /// </summary>
        /// <param name="maskLength">the mask length</param>
        /// <returns>the maximal address in the range of addresses
        /// defined by the combination of this address and the inclusive range of 
        /// addresses defined by the mask length.</returns>
        public NetworkIPAddress GetMaxOfRange(int maskLength)
        {
            // Works on a copy so this instance keeps its zero-filled start of range while the copy
            // gets all ones after the mask.
            var max = new byte[Address.Length];
            Address.CopyTo(max, 0);
            MaskAnAddress(max, maskLength, true);
            return new NetworkIPAddress(new IPAddress(max));
        }

        // ip4Pattern explanation:
        // 
        // \A	Declares that the regex must match at the beginning of the subject.
        //
        // (       Begins the capture group
        //
        // ( That group begins with a series of one or more digits. This matches the first byte of the form 83.*.*.*
        //  \d	Matches a digit (0-9).
        //  +	Repeats the previous item once or more.
        //
        // (      Begins a group. Note that this is NOT a capture group
        //  \.	Matches an ASCII period character.
        //  (  The last expression within the group is a 
        //  \d  	Matches a digit (0-9).
        //  +  	Repeats the previous item once or more.
        //  |	Alternates between its surrounding groups.
        //  \* 	Matches an ASCII asterisk.
        //  ) 	Ends a group and returns an error if it isn't present.
        //
        // {0,3}  Repeats the preceding item from zero to three times.
        // )	Ends a group and returns an error if it isn't present.
        // \z	Declares that the regex must match at the end of the subject.

        static Regex ip4Pattern = new Regex(@"\A(\d+)(\.(\d+|\*)){0,3}\z");
        /// <summary>
        /// Only checks for one to three digits; range limits per family are enforced by the caller.
        /// </summary>
        static Regex maskPattern = new Regex(@"\A\d{1,3}\z"); // all digits, 1 to 3 characters
       
        public static string TrailingZeroWarning = "An address you have entered finishes in a zero. " +
            "Note that, despite the trailing zero, NPM will read it as a single address, not a range. " +
            "To match a range of addresses, you can either use the current standard notation by appending the " +
            "mask length after a slash e.g \"192.188.0.0/24\" or, for IPV4 addresses only, the old style equivalent: \"192.168.0.*\".";
        /// <summary>
        /// If this is a single address (no mask) that finishes in a zero, then we show an information message to point
        /// out that the trailing zero has no special meaning.
        /// It is still customary for users to use list queries this way, thinking that they are specifying
        /// a range of addresses, so we listen for this pattern and output an explanatory message
        /// </summary>
        /// <param name="asInputByUser">The string format as input by the user</param>
        /// <returns></returns>
        public bool ShowInformationMessage(string asInputByUser)
        {
            if (!ShouldBeMasked() &&
                Address[Address.Length -1] == 0x00)
            {
                Utilities.ShowInformationMessage(NetworkIPAddress.TrailingZeroWarning);
               return true;
            }
            return false;
        }

        Tuple<string, string> GetRangeAsStrings()
        {
            string startOfRange = this.ToString();
            // ToString appends "/n" for a range, so everything from the slash on is cut to leave
            // only the start address.
            int posOfSlash = startOfRange.IndexOf('/');
            if (posOfSlash != -1)
                startOfRange = startOfRange.Substring(0, posOfSlash);
            string endOfRange = this.GetMaxOfRange(MaskLength).ToString();
            return new Tuple<string, string>(startOfRange, endOfRange);
        }

        private bool ShouldBeMasked()
        {
            // Compares against the full length of the family, so any mask shorter than 32 or 128
            // bits marks a range.
            return this.MaskLength != (this.V6 ? 128 : 32);
        }

        static string nonCanonicalWarning = "As entered, your IP address range covers addresses from {0} to {1}. NPM allows both IPV4 and IPV6 addresses with in the more modern format with an appended mask length. " +
            Environment.NewLine + Environment.NewLine +
            "As a convenience to users who are not familiar with this notation, and who only need to match on muliples of 8 bits, address ranges in the old format using asterisks will also work." +
            Environment.NewLine + Environment.NewLine +
            "Do you want us to convert your address to the new format?";


        /// <summary>
        /// Deep copy the current address range.
        /// </summary>
        /// <returns>Deep copy the current address range</returns>
        public NetworkIPAddress Clone()
        {
            // The byte array is cloned so masking the copy cannot change this instance; Address
            // must not be null here.
            return new NetworkIPAddress() { Address = (byte[])this.Address.Clone(), MaskLength = this.MaskLength };
        }

        /// <summary>
        /// Create a new address range object from a string representation, e.g. "66.33.2.0/24"
        /// </summary>
        /// <param name="stringRepresentation">FromStringRepresentation</param>
        /// <param name="errorMessage">null if parsed OK, errorMessage if fails.</param>
        /// <returns>null if fails.</returns>
        public static NetworkIPAddress FromStringRepresentation(string stringRepresentation, out string errorMessage)
        {
            if (stringRepresentation == null)
                stringRepresentation = "";

            // Any colon marks the input as IPv6, including mixed forms that end in dotted IPv4
            // notation.
            bool isV6 = stringRepresentation.IndexOf(':') != -1;

            // strip the slash and number to the right of it if there, find out if the mask length was specified
            // and set it. Note that SplitIpAddressAndMaskLength will mask the ipAddressString out what's left of
            // the '/', ready for us to use most efficiently
            Tuple<string, int, string> splitIpAndMask = SplitIpAddressAndMaskLength(stringRepresentation);
            string ipAddressString = splitIpAndMask.Item1;
            int maskLength = splitIpAndMask.Item2;
            errorMessage = splitIpAndMask.Item3;
            
            if (errorMessage != null)
                return null;

            // -1 is the "no slash" sentinel from SplitIpAddressAndMaskLength, so only values below
            // it are rejected here.
            if (maskLength < -1) // will be set to -1 if not given by the user
            {
                errorMessage = "Negative mask length";
                return null;
            }
            // Zero is rejected because it would match every address.
            if (maskLength == 0)
            {
                errorMessage = "A mask-length of zero means that the query will match any IP address.";
                return null;
            }

            byte[] bytes;
            if (isV6)
            {
                if (maskLength > 128)
                {
                    errorMessage = "The mask length must not be longer than 128 bits.";
                    return null;
                }

                // this is an IPV6 address, there are 16 bytes per address
                bytes = new byte[16];
                bytes.Initialize();
                // No slash means a single IPv6 address, so the mask covers all 128 bits.
                if (maskLength == -1)
                    maskLength = 128;

                IPAddress address;
                // IPv6 relies entirely on the framework parser; asterisk wildcards are not
                // accepted for this family.
                if (IPAddress.TryParse(ipAddressString, out address))
                {
                    bytes = address.GetAddressBytes();
                }
                else
                {
                    errorMessage = "Invalid IPV6 string representation";
                    return null;
                }
            }
            else
            {
                bool userHasExplicitlySpecifiedMask = maskLength != -1;

                // With no slash the mask is built up 8 bits per numeric octet, so "192.168" gives
                // 16 and "10.*.*.*" gives 8.
                if (!userHasExplicitlySpecifiedMask)
                    maskLength = 0; // will be set as we go

                else if (maskLength > 32)
                {
                    errorMessage = "The mask length must not be longer than 32 bits.";
                    return null;
                }

                // this is an IPV4 address, 4 bytes
                bytes = new byte[4];
                bytes.Initialize();
                ipAddressString = ipAddressString.Trim();
                // The pattern allows one to four dot-separated parts, digits only in the first, so
                // a leading "*" or a trailing dot fails here.
                if (!ip4Pattern.IsMatch(ipAddressString))
                {
                    errorMessage = v4formatError;
                    return null;
                }

                string[] ipBytes = ipAddressString.Split('.');

                if (ipBytes.Length < 1 || ipBytes.Length > 4)
                {
                    errorMessage = "Format Error. Empty or too many dots";
                    return null;
                }

                bool wildCardFound = false;
                for (int i = 0; i < 4; i++)
                {
                    if (i < ipBytes.Length)
                    {
                        string bits = ipBytes[i].Trim();
                        // Once a "*" or empty part is seen, every later part is treated as a
                        // wildcard too, so its byte stays zero and adds no mask bits.
                        if (wildCardFound || Utilities.IsEmpty(bits) || bits == "*")
                            wildCardFound = true; // as soon as we find one wild card, all remaining bits should be - we'll check that later
                        else
                        {
                            int val = 0;
                            if (int.TryParse(bits, out val))
                            {
                                // The pattern admits any length of digits, so the byte range 0 to
                                // 255 is checked here.
                                if (val < 0 || val > 255)
                                {
                                    errorMessage = "Format error. Number outside the range 0 to 255 encountered";
                                    return null;
                                }
                                else
                                {
                                    // if the mask legnth wasn't provided by the user, calc it on the fly
                                    if (!userHasExplicitlySpecifiedMask) 
                                        maskLength += 8;

                                    bytes[i] = (byte) val;
                                }
                            }
                            // if we don't get a number here it has been a wild card, specified with '*'

                        }
                    }
                }
            }

            NetworkIPAddress toReturn = new NetworkIPAddress() { Address = bytes, MaskLength = maskLength };
            toReturn.MaskTo(maskLength);
            return toReturn;
        }

        /// <summary>
        /// Splits the string representation passed in around the first slash (if there is one) and returns the first part,
        /// the number following the slash as an integer (or -1 if no slash was found), and an error message (or null).
        /// <remarks>A routine used by <see cref="FromStringRepresentation"/>. 
        /// The string representation is trimmed before being split.</remarks>
        /// </summary>
        /// <param name="stringRepresentation"></param>
        /// <returns>the first part of the string up to the mask character, the mask length, and an error message or null</returns>
        static Tuple<string, int, string> SplitIpAddressAndMaskLength(string stringRepresentation)
        {
            string errorMessage = null;
            string ipAddress;
            int maskLength = -1;
            // Trimming first lets spaces around the whole entry and around the slash be ignored.
            stringRepresentation = stringRepresentation.Trim();
            int posOfMaskSymbol = stringRepresentation.IndexOf('/');
            if (posOfMaskSymbol == -1)
	            ipAddress = stringRepresentation;
            else
            {
                ipAddress = stringRepresentation.Substring(0, posOfMaskSymbol);
                string spaceTrimmedRemainder = stringRepresentation.Substring(posOfMaskSymbol + 1).Trim();
                // Even when the mask text is invalid, TryParse still runs and leaves maskLength at
                // 0; the caller checks the error message first.
                if (!maskPattern.IsMatch(spaceTrimmedRemainder))
                    errorMessage = "The slash symbol must be followed by a numeric mask length";
                int.TryParse(spaceTrimmedRemainder, out maskLength);
            }
            return new Tuple<string,int,string>(ipAddress, maskLength, errorMessage);
        }

        /// <summary>
        /// Compares only the address bytes; two entries with the same bytes but different mask
        /// lengths count as equal.
        /// </summary>
        public bool Equals(NetworkIPAddress otherAddress)
        {
            bool equal = false;
            if (otherAddress != null)
            {
                if (otherAddress.AddressLength == this.AddressLength)
                {
                    equal = true;
                    for (int i = 0; i < this.Address.Length; i++)
                    {
                        if (this.Address[i] != otherAddress.Address[i])
                        {
                            equal = false;
                            break;
                        }
                    }
                }
            }
            return equal;
        }

        static string v4formatError = Environment.NewLine + Environment.NewLine +
        "NPM understands various IPV4 formats. For example:" + Environment.NewLine +
		"\"192.168.0.1\" - matches a single address. " + Environment.NewLine +
		"\"192.168.0.*\" - matches a range of 256 addresses" + Environment.NewLine +
		"\"192.168\" - matches a range of 65,536 addresses" + Environment.NewLine +
		"\"192.168.80.0/20\" - matches a range of 4096 addresses" + Environment.NewLine + Environment.NewLine +
        "Any recognized IPV6 format, Range masking for IPV6 is denoted by a /n suffix, where n denotes the mask length from 1 to 128 bits. Allowed formats include those that combineIPV6 and IPV4 notation." + 
        Environment.NewLine + Environment.NewLine + "You can also enter multiple address or ranges separated by a semicolon. In that case, each address/range is evaluated and, if any of them matches, thye query as a whole is deemed to match.";

        /// <summary>
        /// The serialized form of this entry - i.e. how it would appear in a raw metadat file.
        /// </summary>
        public override string ToString()
        {
            string toReturn = "< Empty Address >";
            try
            {
                if (AddressLength != 0)
                {
                    IPAddress address = new IPAddress(Address);
                    // Caps an oversized mask at the address length; this changes the stored
                    // MaskLength as a side effect of printing.
                    if (MaskLength > AddressLength)
                        MaskLength = AddressLength;
                    const string chopSlash = "/";
                    if (MaskLength < AddressLength)
                        toReturn = address + chopSlash + MaskLength;
                    else
                        toReturn = address.ToString();
                }
            }
            catch (Exception)
            {
            }
            return toReturn;
            
        }

        public static string ToCanonicalForm(string stringRepresentation, out string errorMessage)
        {
            string toReturn;
            NetworkIPAddress parsed = FromStringRepresentation(stringRepresentation, out errorMessage);
            // On a parse error the input comes back unchanged, so callers must check errorMessage
            // to tell success from failure.
            if (errorMessage != null)
                toReturn = stringRepresentation;
            else
                toReturn = parsed.ToString();
            return toReturn;
        }
        public static string ToCanonicalForm(string stringRepresentation)
        {
            string errorMessage;
            return ToCanonicalForm(stringRepresentation, out errorMessage);
        }

        /// <summary>
        /// Parse the string representation and return an error message if it is malformed, or return null if all is well
        /// This is used for client-side validation.
        /// </summary>
        /// <param name="stringRepresentation">typically based on raw input from the user</param>
        /// <returns>an error message if the string is malformed, or null if all is well</returns>
        public static string ValidateString(string stringRepresentation)
        {
            string errorMessage;
            FromStringRepresentation(stringRepresentation, out errorMessage);
            return errorMessage;
        }
    }
}

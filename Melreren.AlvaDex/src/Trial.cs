/*
 * Builds and checks trial expiry strings made of a yyyy-MM-dd date followed by the uppercase hex
 * MD5 of that date joined with Seed. GenerateExpiryString creates one, CheckDateString recomputes
 * the hash from the date part and compares it with the rest, and DaysRemaining reads only the date
 * part.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;


namespace Melreren.AlvaDex
{
    public static class Trial
    {
        public const string ExpiryDateStringName = "Expiry";
        public const int TrialDuration = 60;
        /// <summary>
        /// Appended to the date before hashing, so generating and checking must use the same value.
        /// </summary>
        public const string Seed = "YOUR_TRIAL_SEED";

        const string dateFormat = "yyyy-MM-dd";
        
        public static bool CheckDateString(string expiryString)
        {
            bool retVal = false;

            // Needs more than the ten date characters. A generated string is 42 long, 10 for the
            // date and 32 for the hash, and the comparison below is case-sensitive.
            if(expiryString.Length > 10)
            {
                string date = expiryString.Substring(0, 10);
                string day = CalculateMD5Hash(date + Seed);
                retVal = expiryString.Substring(10) == day;
            }

            return retVal;
        }

        public static string GenerateExpiryString(DateTime date)
        {
            string day = date.ToString(dateFormat);
            string hash = CalculateMD5Hash(day + Seed);

            string retVal = day + hash;
            return retVal;
        }

        public static int DaysRemaining(string expiryString)
        {
            int retVal = -1;

            if (expiryString.Length >= 10)
            {
                DateTime result = DateTime.Today.AddDays(-1);
                // If parsing fails, TryParseExact sets result to DateTime.MinValue, so the
                // difference is large and negative and OnStart treats the trial as expired.
                // Example: an expiry three days ahead gives 3, and an expiry of today gives 0.
                DateTime.TryParseExact(expiryString.Substring(0,10), dateFormat, null, DateTimeStyles.None, out result);

                retVal = (int) (result - DateTime.Today).TotalDays;
            }
            return retVal;
        }
        

        /// <summary>
        /// The 16 hash bytes become 32 characters, each byte written as two uppercase hex digits by
        /// "X2".
        /// </summary>
        private static string CalculateMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

    }




}

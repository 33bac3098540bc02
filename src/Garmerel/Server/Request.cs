/*
 * Base for server requests. It adds the required authvars field to a query and can compute a
 * request signature.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Garmerel.Native.Crossplatform;

namespace Garmerel.Server
{
    public class Request
    {
        private static string SERVER_SIGNATURE = "YOUR_SERVER_SIGNATURE";

        public enum ResponseStatus
        {
            Ready,
            Error
        }

        protected static void AddRequiredFields(ref Query query)
        {
            query.Add("authvars", SharedPrefs.Authvars);
        }

        /// <summary>
        /// Joins authvars (with "%22" turned back into a quote) and each key=value pair, then sorts
        /// them ordinally. Each entry is followed by "&amp;", then SERVER_SIGNATURE is appended,
        /// and the result is the lowercase hex MD5 of the UTF-8 bytes.
        /// </summary>
        static string GetSignature( string authvars, Dictionary<string, string> queryDict )
        {
            string result = string.Empty;
         
            // One extra slot holds authvars ahead of the query pairs.
            string[] mass = new string[queryDict.Count + 1];
            authvars = authvars.Replace("%22", "\"");
            mass[0] = authvars;
            int index = 1;
            foreach (var queryPair in queryDict)
            {
                string value = queryPair.Key + "=" + queryPair.Value;
                mass[index] = value; index++;
            }

            // Ordinal sorting gives the same order regardless of culture, so "a=1" always precedes
            // "b=2".
            Array.Sort(mass, StringComparer.Ordinal);

            foreach (string s in mass)
            {
                result += s + "&";
            }

            result += SERVER_SIGNATURE;
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(result));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes two lowercase hex digits per byte, so 16 bytes give 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }
            result = sb.ToString();

            return result;
        }
    }
}

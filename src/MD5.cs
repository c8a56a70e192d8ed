using System.Text;

namespace SYSALIN {
    public class MD5 {
        /// <summary>
        /// Lower-case hex MD5 of the string's UTF-8 bytes.
        /// </summary>
        public static string md5(string s) {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(s));
            return System.Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}

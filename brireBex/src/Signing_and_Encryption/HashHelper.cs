/*
 * Hashes a string's UTF-8 bytes with SHA-1 and returns the 20-byte digest as 40 lowercase hex
 * characters, two per byte through the "x2" format.
 */
using System.Text;
using System.Security.Cryptography;

namespace brireBex.Signing_and_Encryption {
    public class HashHelper {
        public static string StringToSha1(string originalString) {
            using (SHA1 sha1 = SHA1.Create()) {
                byte[] data = sha1.ComputeHash(Encoding.UTF8.GetBytes(originalString));
                var sb = new StringBuilder(data.Length * 2);

                foreach (byte b in data) {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}

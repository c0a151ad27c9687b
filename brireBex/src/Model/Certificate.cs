/*
 * Holds a certificate's common name and verified flag, and provides a shared DoNotSign instance
 * whose name is null.
 */
using System.Security.Cryptography.X509Certificates;
using brireBex.Properties;

namespace brireBex.Model
{
    class Certificate
    {
        public static readonly Certificate DoNotSign = new Certificate()
        {
            CommonName = null,
            IsVerified = false
        };

        public string CommonName { get; set; }
        public bool IsVerified { get; set; }
    }
}

/*
 * Signing helpers over the current user's personal certificate store. They list certificates with
 * private keys as SigningIdentityDescriptor values, find one by thumbprint, common name or issuer
 * and serial, sign a UTF-8 string as attached CMS, and read back the content and signers of such a
 * message. Each descriptor records the trust chain result and whether its certificate is
 * installed. Sign looks the certificate up again by thumbprint, so a descriptor carries only
 * identifying values. Failures surface as SigningError with a Code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using brireBex.Model;

namespace brireBex.SigningAndEncryption {
    class SigningServices {
        public class SigningError : System.Exception {
            public enum Code {
                UserDenied,
                IdentityNotFound,
                EncoderCreationFailed,
                EncodingFailed,
                Unknown
            }

            public Code ErrorCode { get; }

            /// <summary>
            /// Without a message, the code name, for example "UserDenied", becomes the exception
            /// message.
            /// </summary>
            public SigningError(Code errorCode, string message = null, System.Exception innerException = null) : base(message ?? errorCode.ToString(), innerException) {
                ErrorCode = errorCode;
            }
        }

        /// <summary>
        /// HResults checked after a failed signature: the first triggers the end-certificate-only
        /// retry in Sign, and the other three mark user cancellation in IsUserDenied.
        /// </summary>
        const int UntrustedRootHResult = -2146762486;
        const uint NteUserCancelled = 0x80090036u;
        const uint ScardCancelledByUser = 0x8010006Eu;
        const uint ErrorCancelled = 0x800704C7u;

        /// <summary>
        /// Each call opens the store again, read-only, so results include certificates installed
        /// since the last call.
        /// </summary>
        public static X509Certificate2Collection AllSigningIdentities() {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            return store.Certificates;
        }

        /// <summary>
        /// Only certificates with a private key can sign, so the others are dropped; building each
        /// descriptor also builds a trust chain, which costs one chain build per certificate.
        /// </summary>
        public static List<SigningIdentityDescriptor> AllSigningIdentityDescriptors() {
            List<SigningIdentityDescriptor> signingIdentityDescriptors = new List<SigningIdentityDescriptor>();

            foreach (X509Certificate2 certificate in AllSigningIdentities()) {
                if (certificate.HasPrivateKey) {
                    signingIdentityDescriptors.Add(GetSigningIdentityDescriptor(certificate, true));
                }
            }

            return signingIdentityDescriptors;
        }

        public static SigningIdentityDescriptor GetSigningIdentityDescriptorMatching(string thumbprint) {
            if (string.IsNullOrEmpty(thumbprint)) {
                return null;
            }

            // validOnly false keeps expired and untrusted certificates; a thumbprint match without
            // a private key is skipped, and null is returned if no match remains.
            foreach (X509Certificate2 certificate in AllSigningIdentities().Find(X509FindType.FindByThumbprint, thumbprint, false)) {
                if (certificate.HasPrivateKey) {
                    return GetSigningIdentityDescriptor(certificate, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first match or null. A null commonName matches a certificate whose subject
        /// has no CN part, because that certificate's common name is also null.
        /// </summary>
        public static SigningIdentityDescriptor GetSigningIdentityDescriptorMatchingCommonName(string commonName) {
            return AllSigningIdentityDescriptors().FirstOrDefault(descriptor => descriptor.CommonName == commonName);
        }

        public static SigningIdentityDescriptor GetSigningIdentityDescriptorMatching(string serialNumber, string issuerDistinguishedName) {
            return AllSigningIdentityDescriptors().FirstOrDefault(descriptor => descriptor.IssuerDistinguishedName == issuerDistinguishedName && descriptor.SerialNumber == serialNumber);
        }

        /// <summary>
        /// Unlike the lookups above, this also counts certificates without a private key.
        /// </summary>
        public static bool IsSigningIdentityAvailable(string commonName) {
            List<string> availableIdentities = AllSigningIdentities().OfType<X509Certificate2>()
               .Select(certificate => GetCertificateCommonName(certificate)).ToList();

            if (availableIdentities != null && availableIdentities.Contains(commonName)) {
                return true;
            }
            return false;
        }

        public static SigningIdentityDescriptor GetSigningIdentityDescriptor(X509Certificate2 certificate, bool isInstalled) {
            return new SigningIdentityDescriptor(certificate.Thumbprint, certificate.SerialNumber, GetCertificateCommonName(certificate), certificate.NotAfter,
                                                 VerifyTrustChain(certificate), isInstalled, certificate.IssuerName.Name);
        }

        /// <summary>
        /// Splits the subject on commas and strips the prefix from the first CN= part; for example,
        /// "CN=Example Signer, O=Example" gives "Example Signer". Returns null if there is no CN
        /// part.
        /// </summary>
        private static string GetCertificateCommonName(X509Certificate2 certificate) {
            const string commonNameKeyPrefix = "CN=";
            var subject = certificate.Subject.Split(',').Select(part => part.Trim());
            var commonNamePart = subject.FirstOrDefault(part => part.StartsWith(commonNameKeyPrefix));

            return commonNamePart?.Substring(commonNameKeyPrefix.Length);
        }

        /// <summary>
        /// Throws SigningError IdentityNotFound when the descriptor has no thumbprint or when no
        /// installed certificate with that thumbprint has a private key.
        /// </summary>
        public static byte[] Sign(string stringToSign, SigningIdentityDescriptor signingIdentityDescriptor) {
            if (string.IsNullOrEmpty(signingIdentityDescriptor.Thumbprint)) {
                throw new SigningError(SigningError.Code.IdentityNotFound);
            }

            X509Certificate2 signingCertificate = AllSigningIdentities().Find(X509FindType.FindByThumbprint, signingIdentityDescriptor.Thumbprint, false).OfType<X509Certificate2>()
                                  .FirstOrDefault(certificate => certificate.HasPrivateKey);
            if (signingCertificate == null) {
                throw new SigningError(SigningError.Code.IdentityNotFound);
            }

            // The content is embedded, not detached, so the encoded message carries the string
            // itself.
            var cms = new SignedCms(new ContentInfo(new UTF8Encoding().GetBytes(stringToSign)));
            var signer = new CmsSigner(signingCertificate) {
                IncludeOption = X509IncludeOption.WholeChain
            };
            try {
                cms.ComputeSignature(signer);
            }
            catch (CryptographicException ex) {
                // Cancellation is checked first, so a user who cancels is reported as UserDenied,
                // not EncodingFailed.
                if (IsUserDenied(ex)) {
                    throw new SigningError(SigningError.Code.UserDenied, null, ex);
                }
                if (ex.HResult != UntrustedRootHResult) {
                    throw new SigningError(SigningError.Code.EncodingFailed, null, ex);
                }
                // The untrusted root error comes from the whole-chain attempt, so the retry embeds
                // only the signer certificate.
                var fallbackSigner = new CmsSigner(signingCertificate) {
                    IncludeOption = X509IncludeOption.EndCertOnly
                };
                try {
                    cms.ComputeSignature(fallbackSigner);
                }
                catch (CryptographicException ex2) {
                    if (IsUserDenied(ex2)) {
                        throw new SigningError(SigningError.Code.UserDenied, null, ex2);
                    }
                    throw new SigningError(SigningError.Code.EncodingFailed, null, ex2);
                }
            }
            return cms.Encode();
        }

        public static System.Tuple<byte[], List<SigningIdentityDescriptor>> ExtractDataAndSigningIdentityDescriptor(byte[] signedData) {
            var cms = new SignedCms();
            // Decode throws CryptographicException on bytes that are not CMS; a detached message
            // holds no content, so it returns null.
            cms.Decode(signedData);

            if (cms.Detached) {
                return null;
            }

            List<SigningIdentityDescriptor> signingIdentityDescriptors = new List<SigningIdentityDescriptor>();
            // A signer whose certificate cannot be found is left out, so the list can be empty or
            // shorter than SignerInfos.
            foreach (SignerInfo signerInfo in cms.SignerInfos) {
                X509Certificate2 signerCertificate = CertificateForSigner(signerInfo, cms.Certificates);
                if (signerCertificate != null) {
                    // An installed certificate with a private key and the same thumbprint gives a
                    // descriptor marked installed; otherwise the embedded certificate gives one
                    // marked not installed.
                    SigningIdentityDescriptor signatureDescriptor = GetSigningIdentityDescriptorMatching(signerCertificate.Thumbprint);
                    if (signatureDescriptor is not null) {
                        signingIdentityDescriptors.Add(signatureDescriptor);
                    }
                    else {
                        signingIdentityDescriptors.Add(GetSigningIdentityDescriptor(signerCertificate, false));
                    }
                }
            }

            return new System.Tuple<byte[], List<SigningIdentityDescriptor>>(cms.ContentInfo.Content, signingIdentityDescriptors);
        }

        /// <summary>
        /// Prefers the certificate SignerInfo has already resolved, then searches the message's
        /// certificates by subject key identifier or by issuer and serial number; returns null when
        /// nothing matches.
        /// </summary>
        static X509Certificate2 CertificateForSigner(SignerInfo signerInfo, X509Certificate2Collection certificates) {
            var cert = signerInfo.Certificate;
            if (cert != null) {
                return cert;
            }

            if (signerInfo.SignerIdentifier.Type == SubjectIdentifierType.SubjectKeyIdentifier) {
                if (signerInfo.SignerIdentifier.Value is string ski) {
                    return certificates.Find(X509FindType.FindBySubjectKeyIdentifier, ski, false).OfType<X509Certificate2>().FirstOrDefault();
                }
            }
            if (signerInfo.SignerIdentifier.Type == SubjectIdentifierType.IssuerAndSerialNumber) {
                object val = signerInfo.SignerIdentifier.Value;
                if (val != null) {
                    // Value here is an issuer-and-serial object whose IssuerName and SerialNumber
                    // are read by reflection; candidates are narrowed first by serial, then by
                    // issuer name.
                    string issuer = val.GetType().GetProperty("IssuerName")?.GetValue(val) as string;
                    string serial = val.GetType().GetProperty("SerialNumber")?.GetValue(val) as string;
                    if (issuer != null && serial != null) {
                        return certificates.Find(X509FindType.FindBySerialNumber, serial, false).Find(X509FindType.FindByIssuerDistinguishedName, issuer, false).OfType<X509Certificate2>().FirstOrDefault();
                    }
                }
            }
            return null;
        }

        static bool IsUserDenied(CryptographicException exception) {
            // Reinterprets the signed HResult as unsigned so it can be compared with the uint
            // constants.
            var code = (uint) exception.HResult;
            return code == NteUserCancelled || code == ScardCancelledByUser || code == ErrorCancelled;
        }

        /// <summary>
        /// True only when X509Chain.Build succeeds under the default chain policy; a false result
        /// or any exception gives false.
        /// </summary>
        static bool VerifyTrustChain(X509Certificate2 certificate) {
            var chain = new X509Chain();
            try {
                if (chain.Build(certificate)) {
                    return true;
                }
            }
            catch {
                return false;
            }

            return false;
        }
    }
}

/*
 * Signs a small UTF-8 profile with a throwaway RSA identity installed in the current user's
 * personal store, then reads the signed bytes back. The tests check the recovered content, the
 * signer's thumbprint and its installed state. They also check that damaged or unsigned input
 * throws and that a thumbprint with no store entry fails with IdentityNotFound. xUnit builds a new
 * class instance for each test, so the constructor and Dispose install and remove a fresh
 * certificate around every test.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using brireBex.Model;
using brireBex.SigningAndEncryption;
using Xunit;

namespace brireBex.Tests
{
    // Each test puts its own self-signed identity with a private key into the current user's
    // personal store and removes it afterwards.
    public class SigningServicesTests : IDisposable
    {
        const string ProfileXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n\t<key>PayloadDisplayName</key>\n\t<string>Caf\u00e9 profile</string>\n</dict>\n</plist>\n";

        readonly X509Certificate2 certificate;

        public SigningServicesTests()
        {
            using var rsa = RSA.Create(2048);
            // A new GUID in the subject gives each test's identity a distinct name in the shared
            // store.
            var request = new CertificateRequest("CN=brireBex signing test " + Guid.NewGuid(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Valid from a day before now to a day after, so small clock differences cannot make
            // it not yet valid or expired.
            using var ephemeral = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // Round-tripping through PKCS#12 with PersistKeySet yields a certificate whose private
            // key is persisted with it, so the store entry can sign; Exportable keeps that key
            // exportable.
            certificate = X509CertificateLoader.LoadPkcs12(ephemeral.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
        }

        public void Dispose()
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Removes the identity added in the constructor and then releases the certificate
            // object.
            store.Remove(certificate);
            certificate.Dispose();
        }

        [Fact]
        public void SignedProfileReadsBackAsTheSameBytesAndTheSigningIdentity()
        {
            // The identity is found through the store by thumbprint, the same way a stored
            // selection is resolved.
            var identity = SigningServices.GetSigningIdentityDescriptorMatching(certificate.Thumbprint);
            Assert.NotNull(identity);

            var signedData = SigningServices.Sign(ProfileXml, identity);
            var (content, signers) = SigningServices.ExtractDataAndSigningIdentityDescriptor(signedData);

            Assert.Equal(Encoding.UTF8.GetBytes(ProfileXml), content);
            var signer = Assert.Single(signers);
            // Thumbprints are hex text whose letter case may differ, so case is ignored.
            Assert.Equal(certificate.Thumbprint, signer.Thumbprint, ignoreCase: true);
            Assert.True(signer.IsInstalled);
        }

        // A profile signed by an identity no longer installed still names its signer, as not installed.
        [Fact]
        public void SignerNoLongerInstalledIsDescribedAsNotInstalled()
        {
            // Signs while the identity is still installed, then removes it before reading the
            // signature back.
            var signedData = SigningServices.Sign(ProfileXml, SigningServices.GetSigningIdentityDescriptorMatching(certificate.Thumbprint));
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }

            var (_, signers) = SigningServices.ExtractDataAndSigningIdentityDescriptor(signedData);

            var signer = Assert.Single(signers);
            Assert.NotNull(signer);
            Assert.Equal(certificate.Thumbprint, signer.Thumbprint, ignoreCase: true);
            // The signer is still identified from the signature itself, but is reported as not
            // installed.
            Assert.False(signer.IsInstalled);
        }

        [Fact]
        public void DamagedEnvelopeIsRefused()
        {
            var identity = SigningServices.GetSigningIdentityDescriptorMatching(certificate.Thumbprint);
            var signedData = SigningServices.Sign(ProfileXml, identity);

            // Both a truncated envelope and plain unsigned bytes must throw some
            // CryptographicException subtype rather than return content.
            Assert.ThrowsAny<CryptographicException>(() => SigningServices.ExtractDataAndSigningIdentityDescriptor(signedData[..(signedData.Length / 2)]));
            Assert.ThrowsAny<CryptographicException>(() => SigningServices.ExtractDataAndSigningIdentityDescriptor(Encoding.UTF8.GetBytes(ProfileXml)));
        }

        // A stored thumbprint whose identity is gone from the store must not sign.
        [Fact]
        public void SigningWithAnIdentityNotInTheStoreFailsWithIdentityNotFound()
        {
            // A well-formed 40-character thumbprint with an empty second argument, which is not
            // the test certificate installed for this test.
            var missing = new SigningIdentityDescriptor(new string('0', 40), "");

            // Sign reports the missing identity by throwing SigningError rather than by returning
            // null.
            var error = Assert.Throws<SigningServices.SigningError>(() => SigningServices.Sign(ProfileXml, missing));
            Assert.Equal(SigningServices.SigningError.Code.IdentityNotFound, error.ErrorCode);
        }
    }
}

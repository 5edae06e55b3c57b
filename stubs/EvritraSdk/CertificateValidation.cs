// Stand-in for the maker's certificate validation library: an Authenticode check that trusts
// only a file whose signature is intact (the signed hash matches the file and the signer's
// signature verifies) and whose signer names Evritra. It reads the signature with Mono's own
// Authenticode reader, the one behind X509Certificate.CreateFromSignedFile, which alone does not
// compare the hash.
using System;
using Mono.Security.Authenticode;

namespace Evritra.CertificateValidation
{
    public enum TrustStatus { Trusted, NotTrusted }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string fileName)
        {
            try
            {
                var signature = new AuthenticodeDeformatter(fileName);
                // 0: intact and chained to a trusted root; 6: intact, but no root here vouches for
                // the signer, as for the build's test certificate. Any other reason is a missing,
                // altered or broken signature.
                var intact = signature.Reason == 0 || signature.Reason == 6;
                return intact && signature.SigningCertificate.SubjectName.Contains("Evritra") ? TrustStatus.Trusted : TrustStatus.NotTrusted;
            }
            catch (Exception)
            {
                return TrustStatus.NotTrusted;
            }
        }
    }
}

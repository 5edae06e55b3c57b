// Stand-in for the maker's certificate validation library: an Authenticode check that trusts
// only a file whose signature can be read and whose signer names Evritra.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Evritra.CertificateValidation
{
    public enum TrustStatus { Trusted, NotTrusted }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string fileName)
        {
            try
            {
                var signer = X509Certificate.CreateFromSignedFile(fileName);
                return signer.Subject.Contains("Evritra") ? TrustStatus.Trusted : TrustStatus.NotTrusted;
            }
            catch (Exception)
            {
                return TrustStatus.NotTrusted;
            }
        }
    }
}

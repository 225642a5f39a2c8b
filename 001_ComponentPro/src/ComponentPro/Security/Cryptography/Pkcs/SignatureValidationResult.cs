using ComponentPro.Security.Certificates;
namespace ComponentPro.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents the result of the verification of the certificate attached to 
    /// the SignerInfo.
    /// </summary>
    public class SignatureValidationResult
    {
        ComponentPro.Security.Certificates.CertificateVerificationStatus verificationStatus;
        SignatureCertificateVerificationStatus status;
        
        internal SignatureValidationResult()
        {

        }

        /// <summary>
        /// Flags only accumulate through OR, so once a problem is recorded it cannot be cleared by
        /// a later call.
        /// </summary>
        internal void c_TBC(SignatureCertificateVerificationStatus flag)
        {
            status |= flag;
        }

        /// <summary>
        /// Merges another result into this one so that any problem seen in either one shows up in
        /// both status fields.
        /// </summary>
        internal void c_VBC(SignatureValidationResult other)
        {
            status |= other.status;
            verificationStatus |= other.verificationStatus;
        }

        /// <summary>
        /// A certificate check that fails sets CertificateNotValid even when it adds no status
        /// bits, so Valid then turns false.
        /// </summary>
        internal void c_WBC(ValidationResult result)
        {
            verificationStatus |= result.Status;
            if (!result.Valid)
                status |= SignatureCertificateVerificationStatus.CertificateNotValid;
        }

        /// <summary>
        /// Gets the verification status of the certificate.
        /// </summary>
        public ComponentPro.Security.Certificates.CertificateVerificationStatus VerificationStatus
        {
            get
            {
                return verificationStatus;
            }
        }

        /// <summary>
        /// Gets the verification status of the signer certificate.
        /// </summary>
        public SignatureCertificateVerificationStatus Status
        {
            get
            {
                return status;
            }
        }

        /// <summary>
        /// Gets true if the certificate attached to the SignerInfo could 
        /// be verified without any problem, and false otherwise.
        /// </summary>
        public bool Valid
        {
            get
            {
                return status == SignatureCertificateVerificationStatus.NoError;
            }
        }
    }
}

namespace ComponentPro.Security.Certificates
{
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	
	using ComponentPro.Security.Certificates;
    /// <summary>
    /// Event handlers that intended to use in connection-context.
    /// </summary> 
    public class CertificateHandlers
    {
        /// <summary>
        /// Gets the SSL/TLSServer authentication client certificate from local store.
        /// </summary>
        /// <param name="sender">The source of the event. In this case,
        /// the sender is sslClientAuthentication object.</param>
        /// <param name="e">The <see cref="CertificateRequiredEventArgs"/> 
        /// instance containing the event data. Event has not handled if the 
        /// handler does not set certificate collection.</param>
        public static void StoreSearchCertificateRequiredHandler(object sender, CertificateRequiredEventArgs e)
        {
            // The certificate must have a private key and be usable for key exchange and SSL
            // server authentication; all four flags together form one requirement.
            const CertificateKeyRequirement reqKey = 
                CertificateKeyRequirement.HasPrivate |
                CertificateKeyRequirement.ExchangeOnly |
                CertificateKeyRequirement.NeedsKeyExchange |
                CertificateKeyRequirement.SslServer;

            CertificateStore store = new CertificateStore(CertificateStoreType.CU_My);

            // If the server sent acceptable issuers, only those issuers are searched. A null or
            // empty list searches the whole personal store.
            CertificateFilter [] filters = (e.Issuers != null && e.Issuers.Length > 0) ? store.Search(e.Issuers, reqKey) : store.Search(reqKey);

            if (filters.Length == 0)
            {
                // No match leaves the event unhandled.
                e.Certificates = null;
                return;
            }

            // Only the first match is offered.
            X509Certificate2 found = new X509Certificate2(filters[0].GetBytes());
            X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            X509Certificate2Collection matches;
            try
            {
                x509Store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                matches = x509Store.Certificates.Find(X509FindType.FindByThumbprint, found.Thumbprint, false);
            }
            finally
            {
                x509Store.Close();
            }
            e.Certificates = matches.Count > 0 ? new X509Certificate2Collection(matches[0]) : new X509Certificate2Collection(found);
        }
    }
}

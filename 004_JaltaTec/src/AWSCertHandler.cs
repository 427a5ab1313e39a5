/*
 * Decides whether UnityWebRequest accepts a server certificate: it parses the raw bytes as an
 * X.509 certificate and accepts only if a chain to a trusted root can be built.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography.X509Certificates;

public class AWSCertHandler : CertificateHandler
{

    /// <summary>
    /// Validates the server certificate against the device's trusted roots
    /// </summary>
    /// <param name="certificateData"></param>
    /// <returns></returns>
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        // Missing or empty data is rejected before any parsing.
        if (certificateData == null || certificateData.Length == 0)
            return false;

        try
        {
            X509Certificate2 certificate = new X509Certificate2(certificateData);
            X509Chain chain = new X509Chain();
            // Revocation lists are not consulted, so the result depends on the chain alone.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain.Build(certificate);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            // Bytes that don't parse as a certificate count as a rejection instead of throwing out
            // of the handler.
            return false;
        }
    }
}

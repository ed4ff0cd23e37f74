/*
 * Looks up an X.509 certificate by serial number in the local machine's TrustedPeople store and
 * returns the first match, throwing when the serial is empty or nothing matches.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace RENLEREN.Common
{
    public class CertificadoDigital
    {
        /// <summary>
        /// Método que recupera o certificado pela chave serial
        /// </summary>
        /// <param name="serialNumber">Chave serial</param>
        /// <returns>Certificado correspondente ao parâmetro: serialNumber</returns>
        public static X509Certificate2 GetCertificado(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException("A Chave serial do certificado não foi informada.");
            }

            X509Store store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            // OpenExistingOnly makes Open fail instead of creating the store when it does not
            // exist.
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection certs = store.Certificates;
            // With validOnly set to false the search does not filter on chain or time validity.
            X509Certificate2Collection collection = certs.Find(X509FindType.FindBySerialNumber, serialNumber, false);

            if (collection.Count == 0)
            {
                throw new Exception("Nenhum certificado digital foi encontrado ou certificado vencido ");
            }

            // When several certificates share the serial number, the first one in the collection
            // is returned.
            return collection[0];
        }
    }
}

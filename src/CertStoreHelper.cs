/*
 * Lets the current user pick a certificate from their personal store through a Windows selection
 * dialog and returns its subject string. The subject is saved to a text file under the roaming
 * application data folder, so a later run can find the same certificate again by exact subject
 * match. chooseCert is the interactive step, and storeCertSubject and getCertSubject save and
 * reload the subject. getChoosenCert turns a stored subject back into a certificate. The subject
 * string is the only state linking these calls, so storeCertSubject must have run before
 * getCertSubject can read anything.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace DalviLix
{
    public class CertStoreHelper
    {
        private const string cert_subject_setting = "choosen_cert_subject";

        public CertStoreHelper()
        { }

        /// <summary>
        /// Walks the current user's default store in enumeration order and returns the first
        /// certificate whose Subject equals the argument by exact, case-sensitive string
        /// comparison. Returns null when nothing matches, so callers must handle a missing
        /// certificate.
        /// </summary>
        public static X509Certificate2 getChoosenCert (string subject)
        {
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCol = store.Certificates;
            X509Certificate2 outCert = null;

            foreach (X509Certificate2 cert in certCol)
            {
                if(cert.Subject == subject)
                {
                    outCert = cert;
                    break;
                }
            }

            store.Close();
            return outCert;
        }

        /// <summary>
        /// Shows a single-selection dialog over the personal store's certificates that are valid
        /// now and writes diagnostics for the pick to the console. Returns the chosen subject, or
        /// null if the user cancels or a CryptographicException is thrown before the subject is
        /// read.
        /// </summary>
        public static string chooseCert ()
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            // OpenExistingOnly does not create the store, so Open fails if it is absent.
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection certCol = store.Certificates;
           
            // Keeps only certificates whose validity period contains the current time. With
            // validOnly set to false, chain validation is not required to pass.
            X509Certificate2Collection firstFound = certCol.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            // let the user choose one of the valid certificates
           
            X509Certificate2Collection sel = X509Certificate2UI.SelectFromCollection(firstFound, "Izberide digitalno potrdilo za podpis eRačunov", "izberite", X509SelectionFlag.SingleSelection);

            Console.WriteLine("Number of certificates: {0}{1}",
              sel.Count, Environment.NewLine);

            string subject = null;
            foreach (X509Certificate2 x509 in sel)
            {
                try
                {
                    byte[] rawdata = x509.RawData;
                    Console.WriteLine("Content Type: {0}{1}", X509Certificate2.GetCertContentType(rawdata), Environment.NewLine);
                    Console.WriteLine("Friendly Name: {0}{1}", x509.FriendlyName, Environment.NewLine);
                    Console.WriteLine("Subject: {0}{1}", x509.Subject, Environment.NewLine);
                    Console.WriteLine("Subject Name: {0}{1}", x509.SubjectName, Environment.NewLine);
                    Console.WriteLine("Certificate Verified?: {0}{1}", x509.Verify(), Environment.NewLine);
                    Console.WriteLine("Simple Name: {0}{1}", x509.GetNameInfo(X509NameType.SimpleName, true), Environment.NewLine);
                    Console.WriteLine("Signature Algorithm: {0}{1}", x509.SignatureAlgorithm.FriendlyName, Environment.NewLine);
                    Console.WriteLine("Private Key: {0}{1}", x509.PrivateKey?.ToXmlString(false), Environment.NewLine);
                    Console.WriteLine("Public Key: {0}{1}", x509.PublicKey.Key.ToXmlString(false), Environment.NewLine);
                    Console.WriteLine("Certificate Archived?: {0}{1}", x509.Archived, Environment.NewLine);
                    Console.WriteLine("Length of Raw Data: {0}{1}", x509.RawData.Length, Environment.NewLine);
                    // Assigned only after every diagnostic line has been written. SingleSelection
                    // yields at most one certificate, so this is the value returned.
                    subject = x509.Subject;
                    x509.Reset();
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    Console.WriteLine("Information could not be written out for this certificate.");
                }
            }

            store.Close();
            return subject;
        }

        /// <summary>
        /// Overwrites the file on each call, so only the most recent subject is kept.
        /// </summary>
        public static void storeCertSubject (string subject)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            System.IO.File.WriteAllText(folder + "\\solravel_podpis_cert_subject.txt", subject);
        }

        /// <summary>
        /// Throws if storeCertSubject has never run for this user, because ReadAllText needs the
        /// file to exist.
        /// </summary>
        public static string getCertSubject ()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return System.IO.File.ReadAllText(folder + "\\solravel_podpis_cert_subject.txt");
        }
    }
}

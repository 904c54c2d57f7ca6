/*
 * Tests EInvoiceZip and CertStoreHelper on zip packages built from the data folder. A class
 * fixture imports the test certificate once. Each test then packs data files into its own temp
 * folder and runs one package operation with log.Add as its message sink. Entries are read back to
 * check the listing, the envelope values and the XML signature. Operations given a number are
 * followed by saveFromTempFile with the same number, after which the package path holds the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

// EInvoiceZip's temp files are shared by all its calls
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviLix.Tests
{
    // the test certificate in the current user's store MY, with its private key, as README.md puts it there
    public class CertificateFixture
    {
        /// <summary>
        /// This is the pfx imported below, so tests can compare thumbprints and verify signatures
        /// against it.
        /// </summary>
        public readonly X509Certificate2 Cert = new X509Certificate2(EInvoiceZipTests.data("test.pfx"), "test");

        public CertificateFixture()
        {
            // certmgr runs twice, first adding the certificate and then importing its private key,
            // both with the password test.
            foreach (string action in new[] { "-add", "-importKey" })
            {
                using (Process certmgr = Process.Start(new ProcessStartInfo("certmgr", action + " -c -p test My " + EInvoiceZipTests.data("test.pfx")) { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // Reading the output to its end before WaitForExit keeps a full output pipe
                    // from blocking certmgr.
                    certmgr.StandardOutput.ReadToEnd();
                    certmgr.WaitForExit();
                }
            }
            // Files of the My folder are copied into MY, so the store exists under both spellings
            // on a case-sensitive file system.
            string certs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs");
            Directory.CreateDirectory(Path.Combine(certs, "MY"));
            foreach (string file in Directory.GetFiles(Path.Combine(certs, "My")))
                File.Copy(file, Path.Combine(certs, "MY", Path.GetFileName(file)), true);
        }
    }

    public class EInvoiceZipTests : IClassFixture<CertificateFixture>
    {
        private readonly CertificateFixture fixture;
        private readonly List<string> log = new List<string>();
        /// <summary>
        /// A fresh folder for each test instance keeps one test's packages and backups apart from
        /// another's.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dalvilix-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The theory replaces this before calling package, to cover an extension in other case.
        /// </summary>
        private string zipName = "racun.zip";

        public EInvoiceZipTests(CertificateFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        public static string data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        // folder/zipName holding the given files of data/
        private string package(params string[] files)
        {
            string path = Path.Combine(folder, zipName);
            // ZipFile.Open in Create mode throws if the file exists, so a package left by an
            // earlier call in the same test is removed first.
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                    zip.CreateEntryFromFile(data(file), file);
            }
            return path;
        }

        private static XmlDocument entry(string zipPath, string name)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
            using (Stream stream = zip.GetEntry(name).Open())
            {
                XmlDocument xd = new XmlDocument();
                // Whitespace is kept because the signature digests cover the exact XML text, and
                // dropping it would make CheckSignature fail.
                xd.PreserveWhitespace = true;
                xd.Load(stream);
                return xd;
            }
        }

        private static string envelopeValue(string zipPath, string xpath)
        {
            XmlDocument xd = entry(zipPath, "racun.env");
            XmlNamespaceManager manager = new XmlNamespaceManager(xd.NameTable);
            manager.AddNamespace("ns", "hal:icl:01");
            // If the XPath matches nothing this throws, which fails the test.
            return xd.SelectSingleNode(xpath, manager).InnerText;
        }

        private static IEnumerable<string> listing(string zipPath)
        {
            // Each row becomes name, kind and status joined by |, for example racun.pdf|PDF
            // dokument| when the status is empty.
            return EInvoiceZip.getZIPPackageInfo(zipPath).Select(row => string.Join("|", row));
        }

        [Fact]
        public void ListsEachKindOfEntryOfAPackageGivenAsUrl()
        {
            string path = package("racun.xml", "racun.env", "racun.pdf", "opomba.txt");

            Assert.True(EInvoiceZip.isPackage(path));
            Assert.False(EInvoiceZip.isPackage(data("racun.pdf")));
            Assert.Equal(new[] { "racun.xml|eRačun|Nepodpisan", "racun.env|Ovojnica|Za banko", "racun.pdf|PDF dokument|", "opomba.txt|Ostalo|" },
                listing(new Uri(path).AbsoluteUri));
        }

        [Fact]
        public void ChosenCertificateIsFoundWithItsKey()
        {
            CertStoreHelper.storeCertSubject(fixture.Cert.Subject);

            // The subject is stored and read back, and the chosen certificate must be the
            // fixture's and have its private key.
            X509Certificate2 cert = CertStoreHelper.getChoosenCert(CertStoreHelper.getCertSubject());

            Assert.Equal(fixture.Cert.Thumbprint, cert.Thumbprint);
            Assert.True(cert.HasPrivateKey);
        }

        [Theory]
        [InlineData(false, "racun.zip")]
        [InlineData(true, "racun.Zip")]
        public void SignsTheERacunAndCorrectsItsSizeInTheEnvelope(bool sloSignMode, string name)
        {
            CertStoreHelper.storeCertSubject(fixture.Cert.Subject);
            zipName = name;

            Assert.True(EInvoiceZip.signZIPPackage(package("racun.xml", "racun.env", "racun.pdf"), log.Add, sloSignMode));

            // The signed copy sits beside the package as racun.sig plus the original extension,
            // with its case kept.
            string signed = Path.Combine(folder, "racun.sig" + Path.GetExtension(name));
            XmlDocument racun = entry(signed, "racun.xml");
            XmlElement signature = (XmlElement)racun.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            SignedXml signedXml = new SignedXml(racun);
            signedXml.LoadXml(signature);
            Assert.True(signedXml.CheckSignature(fixture.Cert, true));
            // In sloSignMode the first reference points at #data and signed properties are added.
            // Otherwise the reference URI is empty, which covers the whole document.
            Assert.Equal(sloSignMode ? "#data" : "", signedXml.SignedInfo.References.Cast<Reference>().First().Uri);
            Assert.Equal(sloSignMode, signature.InnerXml.Contains("SignedPropertiesId"));

            long size;
            using (ZipArchive zip = ZipFile.OpenRead(signed))
                size = zip.GetEntry("racun.xml").Length;
            Assert.Equal(size.ToString(), envelopeValue(signed, "//ns:attachment[ns:filename='racun.xml']/ns:size"));
            // Signing changes racun.xml, so the envelope must carry its new size. The total adds
            // 574 for racun.pdf, the size asserted for its copy below, and racun.env is not
            // counted.
            Assert.Equal((size + 574).ToString(), envelopeValue(signed, "//ns:attachments/ns:size"));
            Assert.Contains("racun.xml|eRačun|Podpisan", listing(signed));
        }

        [Fact]
        public void SigningNeedsAnERacunAndAnEnvelope()
        {
            CertStoreHelper.storeCertSubject(fixture.Cert.Subject);

            Assert.False(EInvoiceZip.signZIPPackage(package("racun.env", "racun.pdf"), log.Add, false));
            // Each missing part makes signing return false and logs one message that starts with a
            // space.
            Assert.Contains(" V Zip-u ni bil najden noben eRačun.", log);

            Assert.False(EInvoiceZip.signZIPPackage(package("racun.xml", "racun.pdf"), log.Add, false));
            Assert.Contains(" Ovojnica ni bila najdena.", log);
        }

        [Fact]
        public void AttachmentGoesIntoThePackageAndTheEnvelope()
        {
            string path = package("racun.xml", "racun.env", "racun.pdf");
            string attachment = Path.Combine(folder, "priloga.pdf");
            File.Copy(data("racun.pdf"), attachment);

            // The same number 3 goes to saveFromTempFile, which writes the result over path.
            Assert.True(EInvoiceZip.attachToZip(path, new[] { attachment }, 3, log.Add));
            EInvoiceZip.saveFromTempFile(3, path);

            Assert.Contains("priloga.pdf|PDF dokument|", listing(path));
            Assert.Equal("3", envelopeValue(path, "//ns:attachments/ns:count"));
            // Three counted files: racun.xml, racun.pdf and the 574-byte copy. 2108 minus 2 × 574
            // leaves 960 for racun.xml.
            Assert.Equal("2108", envelopeValue(path, "//ns:attachments/ns:size"));
            Assert.Equal("574", envelopeValue(path, "//ns:attachment[ns:filename='priloga.pdf']/ns:size"));
            // The package as it was before attaching is kept as racun.backup1.zip with its three
            // entries.
            Assert.Equal(3, listing(Path.Combine(folder, "racun.backup1.zip")).Count());
        }

        [Fact]
        public void EnvelopeSwitchesToUjpAndBackToTheBank()
        {
            string path = package("racun.xml", "racun.env", "racun.pdf");

            Assert.True(EInvoiceZip.changeZipEnvelopeMode(path, EInvoiceZip.MODE_UJP, 4, log.Add));
            EInvoiceZip.saveFromTempFile(4, path);
            Assert.Contains("racun.env|Ovojnica|Za UJP", listing(path));
            Assert.Equal("UJPLSI20ICL", envelopeValue(path, "/ns:envelope/ns:receiver/ns:receiver_agent"));
            Assert.Equal("UJPLSI20ICL", envelopeValue(path, "//ns:debtor_agent"));

            Assert.True(EInvoiceZip.changeZipEnvelopeMode(path, EInvoiceZip.MODE_BANK, 4, log.Add));
            EInvoiceZip.saveFromTempFile(4, path);
            Assert.Contains("racun.env|Ovojnica|Za banko", listing(path));
            // In bank mode the envelope sits inside a package element, while in UJP mode it is the
            // root, as the two XPaths show.
            Assert.Equal("UJPLSI2DICL", envelopeValue(path, "/ns:package/ns:envelope/ns:receiver/ns:receiver_agent"));
            // The count is 2, racun.xml and racun.pdf, since the envelope is not counted as an
            // attachment.
            Assert.Equal("2", envelopeValue(path, "//ns:attachments/ns:count"));
        }
    }
}

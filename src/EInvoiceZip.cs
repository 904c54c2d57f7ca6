/*
 * Rewrites e-invoice zip packages entry by entry. Each operation opens the source read-only,
 * streams its entries into a new archive, and holds back the envelope (and, when signing, the
 * e-invoices) so it can be edited last by an XML helper. That helper adjusts the envelope's
 * declared sizes, counts or root shape. Signing writes a .sig-named copy beside the input, while
 * attachToZip and changeZipEnvelopeMode write a numbered temp file that saveFromTempFile later
 * swaps into place, keeping a numbered backup. Every entry passes through a temp file on disk, and
 * the temp numbers keep the outer output apart from the per-entry scratch file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace DalviLix
{
    public static  class EInvoiceZip
    {
        /// <summary>
        /// Envelope shapes: MODE_BANK has a package root wrapping the envelope, and MODE_UJP has
        /// the envelope as the root. checkEnvelopeMode tells them apart.
        /// </summary>
        public const int MODE_BANK = 1;
        public const int MODE_UJP = 2;
        /* Parameters: 
         * zipPath - path to zip file
         * log - the OnLog function of the form, for logging purposes
         * return true if the zip had an eRačun and an envelope inside; the signed zip is written beside it
         */
        public static bool signZIPPackage(string zipPath, MainForm.DLogToUser log, bool SloSignMode)
        {
            zipPath = EInvoiceHelper.clearUrlPrefix( zipPath);
            List<ZipArchiveEntry> eracuns = new List<ZipArchiveEntry>();
            ZipArchiveEntry envelope = null;
            // For example, C:\in\pack.zip becomes C:\in\pack.sig.zip. The delete below removes any
            // earlier output, because Create mode fails on an existing file.
            string outZipName = EInvoiceHelper.getZipNameW(zipPath, "sig");
            // if there is already a signed output file, 
            System.IO.File.Delete(outZipName);
            // tmp1 is scratch for every entry in turn. Each ExtractToFile overwrites it, so its
            // content is only meaningful until the following CreateEntryFromFile.
            string tempFile = EInvoiceHelper.getTempFile(1);
            // Becomes false when no e-invoice or no envelope is found. The output zip is still
            // written in both cases.
            bool retVal = true;

            using (ZipArchive readZipArchive = ZipFile.OpenRead(zipPath))
            {
                // for every eRačun inside, sign it, for the envelope, change its contents according to what needs to be changed (size of eRačun)
                using (ZipArchive writeZipArchive = ZipFile.Open(outZipName, ZipArchiveMode.Create))
                {
                    // Only one envelope is held. If several entries match, the last one is kept
                    // and the earlier ones are not copied to the output.
                    foreach (ZipArchiveEntry zae in readZipArchive.Entries)
                    {
                        if (EInvoiceHelper.isEInvoice(zae.FullName))
                        {
                            // save it for signing
                            eracuns.Add(zae);
                        }
                        else if (EInvoiceHelper.isEnvelope(zae.FullName))
                        {
                            // save it for later
                            envelope = zae;
                        }
                        else
                        {
                            // just copy it over
                            zae.ExtractToFile(tempFile, true);
                            // Ordinary entries are written first in their original order, then the
                            // signed e-invoices, then the envelope.
                            writeZipArchive.CreateEntryFromFile(tempFile, zae.FullName);
                        }
                    }
                    // copy over eRačunov
                    // count sizes for envelope
                    Dictionary<string, long> invoiceSizes = new Dictionary<string, long>();
                    if (eracuns.Count == 0)
                    {
                        log(" V Zip-u ni bil najden noben eRačun.");
                        retVal = false;
                    }
                    else
                    {
                        log(" Najdenih eRačunov v Zip-u: " + eracuns.Count);
                    }
                    // Each invoice is signed in place in the temp file, and its length is measured
                    // after signing, so the envelope receives the signed byte size.
                    foreach (ZipArchiveEntry zae in eracuns)
                    {
                        // sign it and place it inside zip
                        zae.ExtractToFile(tempFile, true);
                        XmlSigner.SignXmlFile(tempFile, tempFile, SloSignMode);
                        log(" eRačun podpisan: " + zae.FullName);
                        // Keyed by the full entry name. The envelope's filename text must equal it
                        // exactly for that size to be updated, so an entry inside a folder will
                        // not match a bare name.
                        invoiceSizes[zae.FullName] = new FileInfo(tempFile).Length;
                        writeZipArchive.CreateEntryFromFile(tempFile, zae.FullName);
                    }
                    // modify envelope according to eracuns size changes
                    if (envelope != null)
                    {
                        // Runs after all invoices so invoiceSizes is complete. tmp1 now holds the
                        // envelope instead of the last invoice.
                        envelope.ExtractToFile(tempFile, true);
                        setNewSizesInEnvelope(tempFile, invoiceSizes);
                        writeZipArchive.CreateEntryFromFile(tempFile, envelope.FullName);
                        log(" Ovojnica spremenjena: " + envelope.FullName);
                    }
                    else
                    {
                        log(" Ovojnica ni bila najdena.");
                        retVal = false;
                    }
                }
            }


            return retVal;
        }

        /// <summary>
        /// For each attachments block under an envelope element in the envelope namespace, replaces
        /// the size of every attachment whose filename is a key in newInvoiceSizes. It moves the
        /// block total by the same difference and writes the running total back after each
        /// attachment, then saves over the file. Throws if a size or filename child is missing or a
        /// size is not a long.
        /// </summary>
        public static void setNewSizesInEnvelope(string file, Dictionary<string, long> newInvoiceSizes)
        {
            XmlDocument xd = new XmlDocument();
            // A null resolver means no external DTDs or entities are fetched while loading.
            xd.XmlResolver = null;
            xd.Load(file);
            XmlNamespaceManager manager = new XmlNamespaceManager(xd.NameTable);
            manager.AddNamespace("ns", "hal:icl:01");
            XmlNodeList attachments = xd.SelectNodes("//ns:envelope/ns:attachments", manager);
            foreach(XmlNode att in attachments)
            {
                // Running total starts from the block's declared size and is carried across its
                // attachments.
                long origAttachSize = long.Parse(att.SelectSingleNode("ns:size", manager).InnerText);
                XmlNodeList attNodeList = att.SelectNodes("ns:attachment", manager);
                foreach (XmlNode node in attNodeList)
                {
                    string fname = node.SelectSingleNode("ns:filename", manager).InnerText;
                    // if this attachment has a signed variant in our newInvoiceSizes, use this signed variant
                    if (fname != null && newInvoiceSizes.ContainsKey(fname))
                    {
                        long newSize = newInvoiceSizes[fname];
                        // apply new size
                        long origSize = long.Parse(node.SelectSingleNode("ns:size", manager).InnerText);
                        node.SelectSingleNode("ns:size", manager).InnerXml = newSize.ToString();
                        // For example, a total of 1000 with a.xml listed at 400 and re-signed to
                        // 650 gives 1000 - 400 + 650 = 1250.
                        origAttachSize = origAttachSize - origSize + newSize;
                        Console.WriteLine("Velikost eRačuna " + fname + " v ovojnici popravljena na " + newSize + ".");
                    }
                    // change size (carry over from previous iterations)
                    att.SelectSingleNode("ns:size", manager).InnerText = origAttachSize.ToString();
                }

            }
            // Overwrites the input file, which the caller then adds to the zip.
            xd.Save(file);
        }

        /// <summary>
        /// Returns one row per entry: name, kind label and status text. E-invoices are checked for
        /// a signature and envelopes for their mode, while PDFs and other entries get an empty
        /// status. Both XML checks extract to tmp2, overwriting it each time, and an entry that is
        /// not well-formed XML throws and ends the listing.
        /// </summary>
        public static List<string[]> getZIPPackageInfo(string zipPath)
        {
            zipPath = EInvoiceHelper.clearUrlPrefix(zipPath);
            List<string[]> info = new List<string[]>();
            using (ZipArchive readZipArchive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry zae in readZipArchive.Entries)
                {
                    if (EInvoiceHelper.isEInvoice(zae.FullName))
                    {
                        string tempFile = EInvoiceHelper.getTempFile(2);
                        zae.ExtractToFile(tempFile, true);
                        bool isSigned = checkIfSigned(tempFile);
                        info.Add(new string[] { zae.FullName, "eRačun", isSigned ? "Podpisan" : "Nepodpisan" });
                    }
                    else if (EInvoiceHelper.isEnvelope(zae.FullName))
                    {
                        string tempFile = EInvoiceHelper.getTempFile(2);
                        zae.ExtractToFile(tempFile, true);
                        int mode = checkEnvelopeMode(tempFile);
                        info.Add(new string[] { zae.FullName, "Ovojnica", mode == MODE_BANK ? "Za banko" : "Za UJP" });
                    }
                    else if (EInvoiceHelper.isPdf(zae.FullName))
                    {
                        info.Add(new string[] { zae.FullName, "PDF dokument", "" });
                    }
                    else
                    {
                        info.Add(new string[] { zae.FullName, "Ostalo", ""});
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// True when any element named Signature exists, either in the XML-DSig namespace or in no
        /// namespace. A Signature element in any other namespace is not counted.
        /// </summary>
        public static bool checkIfSigned(string file)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(file);
            XmlNamespaceManager manager = new XmlNamespaceManager(xd.NameTable);
            manager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            XmlNodeList signatures = xd.SelectNodes("//ds:Signature", manager);
            //try also without a namespace
            XmlNodeList defSignatures = xd.SelectNodes("//Signature", manager);
            return signatures.Count > 0 || defSignatures.Count > 0;
        }

        /// <summary>
        /// Commits a temp output. The original is first renamed to the first free backup name, for
        /// example pack.zip to pack.backup1.zip, then temp file number is moved to the original
        /// path. number must match the tempFileNum the producing method used, and File.Move throws
        /// if that temp file is missing.
        /// </summary>
        public static void saveFromTempFile(int number, string zipFile)
        {
            string name = EInvoiceHelper.getZipNameWNumbering(zipFile, "backup");
            System.IO.File.Move(zipFile, name);
            string tempFilePath = EInvoiceHelper.getTempFile(number);
            System.IO.File.Move(tempFilePath, zipFile);
        }

        /* Parameters: 
         * zipPath - path to zip file
         * attachments - file names of attachments to place inside package
         * log - the OnLog function of the form, for logging purposes
         * return true if there was an envelope to modify, or false otherwise
         */
        public static bool attachToZip(string zipPath, string[] attachments, int tempFileNum, MainForm.DLogToUser log)
        {
            // Builds the new package in temp file tempFileNum, deleted first so Create mode
            // succeeds, and leaves zipPath untouched; saveFromTempFile commits it. tempFileNum
            // must not be 2, because tmp2 is the per-entry scratch file.
            zipPath = EInvoiceHelper.clearUrlPrefix(zipPath);
            ZipArchiveEntry envelope = null;
            string tempFile = EInvoiceHelper.getTempFile(tempFileNum);
            System.IO.File.Delete(tempFile);
            string tempFileInner = EInvoiceHelper.getTempFile(2);
            bool retVal = true;

            using (ZipArchive readZipArchive = ZipFile.OpenRead(zipPath))
            {
                using (ZipArchive writeZipArchive = ZipFile.Open(tempFile, ZipArchiveMode.Create))
                {
                    foreach (ZipArchiveEntry zae in readZipArchive.Entries)
                    {
                        if (EInvoiceHelper.isEnvelope(zae.FullName))
                        {
                            // save it for later
                            envelope = zae;
                        }
                        else
                        {
                            // just copy it over
                            zae.ExtractToFile(tempFileInner, true);
                            writeZipArchive.CreateEntryFromFile(tempFileInner, zae.FullName);
                        }
                    }
                    // copy over attachments
                    List<Tuple<string, string, long>> attachInfos = new List<Tuple<string, string, long>>();
                    // count sizes for envelope
                    foreach (string attachPath in attachments)
                    {
                        // The entry name is the bare file name, so C:\docs\extra.pdf becomes
                        // extra.pdf. The size is the file's length on disk, not its compressed
                        // size in the zip.
                        string attachName = Path.GetFileName(attachPath);
                        long size = new FileInfo(attachPath).Length;
                        writeZipArchive.CreateEntryFromFile(attachPath, attachName);
                        attachInfos.Add(new Tuple<string, string, long>(attachPath, attachName, size));
                        log(" Priponka dodana: " + attachPath);
                    }
                    // modify envelope according to the added attachments
                    if (envelope != null)
                    {
                        // The envelope is handled last so it can list the attachments already
                        // written.
                        envelope.ExtractToFile(tempFileInner, true);
                        addAttachmentsToEnvelope(tempFileInner, attachInfos, log);
                        writeZipArchive.CreateEntryFromFile(tempFileInner, envelope.FullName);
                        log(" Ovojnica spremenjena: " + envelope.FullName);
                    }
                    else
                    {
                        log(" Ovojnica ni bila najdena.");
                        retVal = false;
                    }
                }
            }


            return retVal;
        }

        /* Add the attachments from "attachInfos" to the envelope and increase its size and count accordingly
         */
        private static void addAttachmentsToEnvelope(string file, List<Tuple<string, string, long>> attachInfos, MainForm.DLogToUser log)
        {
            // For every attachments block, appends one attachment element per new file and raises
            // the block's size by their byte lengths and its count by their number. For example,
            // size 5000 and count 2 plus files of 300 and 700 bytes gives size 6000 and count 4.
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(file);
            XmlNamespaceManager manager = new XmlNamespaceManager(xd.NameTable);
            manager.AddNamespace("ns", "hal:icl:01");
            XmlNodeList attachments = xd.SelectNodes("//ns:envelope/ns:attachments", manager);
            foreach (XmlNode att in attachments)
            {
                long size = long.Parse(att.SelectSingleNode("ns:size", manager).InnerText);
                long count = long.Parse(att.SelectSingleNode("ns:count", manager).InnerText);
                // add info for every attachment
                foreach (Tuple<string,string,long> attachInfo in attachInfos)
                {
                    // Created with no namespace, so saving under the envelope's default namespace
                    // adds empty xmlns declarations. cleanXMLStuff strips these so the elements
                    // read back in the surrounding default namespace.
                    XmlElement newNode = xd.CreateElement("attachment");
                    XmlElement newNodeName = xd.CreateElement("filename");
                    newNodeName.InnerText = attachInfo.Item2;
                    XmlElement newNodeSize = xd.CreateElement("size");
                    newNodeSize.InnerText = attachInfo.Item3.ToString();
                    XmlElement newNodeType = xd.CreateElement("type");
                    // The type is set to PDF for every attachment, whatever the file's extension.
                    newNodeType.InnerText = "PDF";
                    XmlElement newNodeDescription = xd.CreateElement("description");
                    newNodeDescription.InnerText = "Dodatna priponka";
                    newNode.AppendChild(newNodeName);
                    newNode.AppendChild(newNodeSize);
                    newNode.AppendChild(newNodeType);
                    newNode.AppendChild(newNodeDescription);
                    size += attachInfo.Item3;
                    count++;
                    att.AppendChild(newNode);
                }
                att.SelectSingleNode("ns:size", manager).InnerText = size.ToString();
                att.SelectSingleNode("ns:count", manager).InnerText = count.ToString();
            }
            xd.Save(file);
            // Runs after Save because the cleanup works on the serialized text, not on the DOM.
            cleanXMLStuff(file);

        }

        public static bool changeZipEnvelopeMode(string zipPath, int mode, int tempFileNum, MainForm.DLogToUser log)
        {
            // Same copy-and-replace flow as attachToZip, but only the envelope changes. Scratch
            // goes to tmp101, so tempFileNum must not be 101. Returns false when there is no
            // envelope, though the copy is still written.
            zipPath = EInvoiceHelper.clearUrlPrefix(zipPath);
            ZipArchiveEntry envelope = null;
            string tempFile = EInvoiceHelper.getTempFile(tempFileNum);
            System.IO.File.Delete(tempFile);
            string tempFileInner = EInvoiceHelper.getTempFile(101);
            bool retVal = true;

            using (ZipArchive readZipArchive = ZipFile.OpenRead(zipPath))
            {
                using (ZipArchive writeZipArchive = ZipFile.Open(tempFile, ZipArchiveMode.Create))
                {
                    foreach (ZipArchiveEntry zae in readZipArchive.Entries)
                    {
                        if (EInvoiceHelper.isEnvelope(zae.FullName))
                        {
                            // save it for later
                            envelope = zae;
                        }
                        else
                        {
                            // just copy it over
                            zae.ExtractToFile(tempFileInner, true);
                            writeZipArchive.CreateEntryFromFile(tempFileInner, zae.FullName);
                        }
                    }
                    // modify envelope according to the requested mode
                    if (envelope != null)
                    {
                        envelope.ExtractToFile(tempFileInner, true);
                        changeEnvelopeMode(tempFileInner, mode, log);
                        writeZipArchive.CreateEntryFromFile(tempFileInner, envelope.FullName);
                        log(" Ovojnica spremenjena: " + envelope.FullName);
                    }
                    else
                    {
                        log(" Ovojnica ni bila najdena.");
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A package element in the envelope namespace at the document root means MODE_BANK.
        /// Anything else, including an envelope root, means MODE_UJP.
        /// </summary>
        private static int checkEnvelopeMode(string file)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(file);
            XmlNamespaceManager manager = new XmlNamespaceManager(xd.NameTable);
            manager.AddNamespace("ns", "hal:icl:01");
            XmlNodeList nodes = xd.SelectNodes("/ns:package", manager);
            if (nodes.Count > 0)
            {
                return MODE_BANK;
            }
            else
            {
                return MODE_UJP;
            }
        }

        /// <summary>
        /// Rewrites agent codes and then the root shape to match mode, and finally saves and cleans
        /// the file in place. Agent elements change only when their text starts with the fixed
        /// prefix, so all others are left as they are.
        /// </summary>
        private static void changeEnvelopeMode(string file, int mode, MainForm.DLogToUser log)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(file);
            XmlNamespaceManager manager = new XmlNamespaceManager(xd.NameTable);
            manager.AddNamespace("ns", "hal:icl:01");
            // change receiver_agent and debtor_agent
            XmlNodeList receivers = xd.SelectNodes("//ns:receiver_agent", manager);
            foreach (XmlNode receiver in receivers)
            {
                // The code is picked from two fixed values by mode, so repeating a call with the
                // same mode changes no agent text.
                if (receiver.InnerText.StartsWith("UJPLSI2"))
                {
                    receiver.InnerText = (mode == MODE_BANK ? "UJPLSI2DICL" : "UJPLSI20ICL");
                }
            }
            receivers = xd.SelectNodes("//ns:debtor_agent", manager);
            foreach (XmlNode receiver in receivers)
            {
                if (receiver.InnerText.StartsWith("UJPLSI2"))
                {
                    receiver.InnerText = (mode == MODE_BANK ? "UJPLSI2DICL" : "UJPLSI20ICL");
                }
            }
            // change the header node
            XmlNode rootNode = xd.SelectSingleNode("/ns:package", manager);
            // Changes shape only when it differs from mode: UJP with a package root unwraps, and
            // BANK without one wraps. Otherwise only the agents change.
            if (mode == MODE_UJP && rootNode != null)
            {
                // remove the package and make envelope the root node
                XmlNode newRootNode = xd.SelectSingleNode("//ns:envelope", manager);

                // The envelope's own attributes, including namespace declarations, are cleared
                // before it becomes the root.
                foreach (XmlAttribute atr in newRootNode.Attributes.Cast<XmlAttribute>().ToList())
                {
                    newRootNode.Attributes.Remove(atr);
                }

                XmlNode oldRootNode = xd.SelectSingleNode("//ns:package", manager);
                // The package must leave the document first, because an XmlDocument holds one
                // document element. AppendChild then detaches the envelope from the removed
                // package.
                xd.RemoveChild(oldRootNode);
                xd.AppendChild(newRootNode);

                foreach (XmlAttribute atr in newRootNode.Attributes.Cast<XmlAttribute>().ToList())
                {
                    newRootNode.Attributes.Remove(atr);
                }
            }
            else if (mode == MODE_BANK && rootNode == null)
            {
                // create a package node and attach the contents of current envelope to it
                XmlElement newRootNode = xd.CreateElement("package", "hal:icl:01");
                // The new root gets pkg_type einvoice and an explicit default-namespace attribute
                // equal to its own namespace.
                newRootNode.SetAttribute("pkg_type", "einvoice");
                newRootNode.SetAttribute("xmlns", "hal:icl:01");
                XmlNode oldRootNode = xd.SelectSingleNode("//ns:envelope", manager);
                // RemoveChild on the document requires the envelope to be the document element; a
                // nested envelope makes this throw.
                xd.RemoveChild(oldRootNode);
                newRootNode.AppendChild(oldRootNode);
                xd.AppendChild(newRootNode);
            }

            xd.Save(file);
            // Strips the empty xmlns declarations the serializer adds to moved or unqualified
            // elements.
            cleanXMLStuff(file);
        }

        /// <summary>
        /// Deletes every exact occurrence of an empty xmlns attribute in the text, even inside text
        /// content. It then rewrites the file using WriteAllText's default UTF-8 encoding.
        /// </summary>
        private static void cleanXMLStuff(string file)
        {
            // ugly fix for wrongly produced attributes
            string fileContents = System.IO.File.ReadAllText(file);
            fileContents = fileContents.Replace(" xmlns=\"\"", "");
            System.IO.File.WriteAllText(file, fileContents);
        }

        /// <summary>
        /// Only a .zip suffix, in any case, marks a package; the content is not inspected.
        /// </summary>
        public static bool isPackage(string fileName)
        {
            return fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
        }
    }
}

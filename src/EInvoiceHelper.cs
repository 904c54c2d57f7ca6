/*
 * Classifies zip entries by file-name suffix and derives file names for the package processing.
 * These are fixed temp paths in the roaming application data folder and output names with a marker
 * inserted before the extension.
 */
using System;

namespace DalviLix
{
    public static class EInvoiceHelper
    {
        public static bool isEInvoice(string filename)
        {
            // Any name ending in .xml passes, so the .eracun.xml test adds no further matches.
            // Both tests ignore case.
            return filename.EndsWith(".eracun.xml", StringComparison.OrdinalIgnoreCase) || filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
        }

        public static bool isEnvelope(string filename)
        {
            return filename.EndsWith(".inv", StringComparison.OrdinalIgnoreCase) || filename.EndsWith(".env", StringComparison.OrdinalIgnoreCase);
        }

        public static bool isPdf(string filename)
        {
            return filename.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The same num always yields the same path, so every caller using a number shares and
        /// overwrites one file. For example, num 1 gives tmp1.
        /// </summary>
        public static string getTempFile(int num)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return System.IO.Path.Combine(folder, "tmp" + num);
        }

        /// <summary>
        /// Tries marker1, marker2 and so on until the name is free on disk. For example, pack.zip
        /// with pack.backup1.zip present returns pack.backup2.zip.
        /// </summary>
        public static string getZipNameWNumbering(string name, string att = "sig")
        {
            int num = 1;
            string newname;
            do
            {
                newname = getZipNameW(name, att + num);
                num++;
            } while (System.IO.File.Exists(newname));
            return newname;
        }

        /// <summary>
        /// Inserts the marker before a trailing pdf, xml, zip or json extension in any case, so
        /// report.zip with sig becomes report.sig.zip. Other names come back unchanged.
        /// </summary>
        public static string getZipNameW(string name, string att = "sig")
        {
            string replace = "." + att + ".$1";
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(".(pdf|xml|zip|json)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return rgx.Replace(name, replace);
        }

        public static string clearUrlPrefix(string path)
        {
            return path.StartsWith("file:///") ? new Uri(path).LocalPath : path;
        }
    }
}

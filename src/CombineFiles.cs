/*
 * Combines several text files into one and writes renamed copies of it into the executable's
 * folder. ParseConfig reads CombineFiles.xml into static lists of input files, database names and
 * outputs. GetCombinedFileContents joins the inputs in that list order. SaveOutput then writes one
 * file per output entry, adding the entry's prefix and suffix to each bracketed database name.
 * directoryName must be set before ParseConfig runs, and ParseConfig must run before the other two
 * methods, because they all read this shared static state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace IXRIFEN.Tools.CombineFiles
{
    public class Program
    {
        /// <summary>
        /// Input file names in the order their elements appear in the configuration; this order
        /// sets the order of the combined text.
        /// </summary>
        private static List<string> lstFiles = new List<string>();
        /// <summary>
        /// Database names; SaveOutput rewrites only the square-bracketed form of each name.
        /// </summary>
        private static List<string> lstDbs = new List<string>();
        private static List<OutputInfo> lstOutputs = new List<OutputInfo>();
        private static string directoryName = string.Empty;
        private const string xmlFileName = "CombineFiles.xml";

        static void Main(string[] args)
        {
            // Any exception from parsing, reading or writing ends the run, so outputs after a
            // failing one are not written; the key prompt runs either way.
            try
            {
                directoryName = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                ParseConfig();

                string fileContents = GetCombinedFileContents();

                Console.WriteLine();

                foreach (OutputInfo outInfo in lstOutputs)
                {
                    SaveOutput(fileContents, outInfo);
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine();
                Console.WriteLine("Please make sure the target file is Checked Out from Source control");
                Console.WriteLine();
            }
            Console.WriteLine();
            Console.WriteLine("Press any key to Continue ...");
            Console.ReadKey();
        }

        private static void SaveOutput(string fileContents, OutputInfo outInfo)
        {
            Console.WriteLine("Creating Merged file : {0}", outInfo.FileName);

            // Strings are immutable, so each output starts again from the same unmodified combined
            // text.
            string fileToSave = fileContents;

            foreach (string db in lstDbs)
            {
                // For example, db "Sales" with prefix "Dev_" and suffix "_01" turns "[Sales]" into
                // "[Dev_Sales_01]".
                fileToSave = fileToSave.Replace(string.Format("[{0}]", db),
                                                string.Format("[{0}{1}{2}]", outInfo.Prefix, db, outInfo.Suffix));
            }

            string fullFileName = string.Format(@"{0}\{1}", directoryName, outInfo.FileName.Trim());
            // The false argument overwrites any existing file instead of appending to it.
            using (StreamWriter wr = new StreamWriter(fullFileName, false, Encoding.Default))
            {
                wr.WriteLine(fileToSave);
                wr.WriteLine();
                wr.Close();
            }
        }

        private static string GetCombinedFileContents()
        {
            StringBuilder strBuilder = new StringBuilder();
            // With no file entries the result is an empty string, and each output then holds only
            // line breaks.
            for (int idx = 0; idx < lstFiles.Count; idx++)
            {
                Console.WriteLine("Merging File : {0}", lstFiles[idx].Trim());
                string fileName = string.Format(@"{0}\{1}", directoryName, lstFiles[idx].Trim());

                using (StreamReader rdr = new StreamReader(fileName, Encoding.Default))
                {
                    strBuilder.Append(rdr.ReadToEnd());
                    rdr.Close();
                }

                // Two line breaks after each file keep the end of one file apart from the start of
                // the next.
                strBuilder.AppendLine();
                strBuilder.AppendLine();
            }

            return strBuilder.ToString();
        }

        private static void ParseConfig()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Read from the executable's folder, like the scripts and outputs.
            doc.Load(string.Format(@"{0}\{1}", directoryName, xmlFileName));

            XmlNodeList nodes = doc.SelectNodes(@"//configuration/files/file");
            foreach (XmlNode node in nodes)
            {
                // A file element without a name attribute makes the indexer return null, and the
                // exception reaches Main's handler.
                lstFiles.Add(node.Attributes["name"].Value);
            }

            nodes = doc.SelectNodes(@"//configuration/dbs/db");
            foreach (XmlNode node in nodes)
            {
                lstDbs.Add(node.Attributes["name"].Value);
            }

            nodes = doc.SelectNodes(@"//configuration/outputs/output");
            foreach (XmlNode node in nodes)
            {
                // Each output element needs prefix, suffix and name attributes.
                lstOutputs.Add(new OutputInfo(node.Attributes["prefix"].Value,
                                              node.Attributes["suffix"].Value,
                                              node.Attributes["name"].Value));
            }
        }
    }

    public class OutputInfo
    {
        public String Prefix { get; set; }
        public String Suffix { get; set; }
        public String FileName { get; set; }

        public OutputInfo(string prefix, string suffix, string fileName)
        {
            this.Prefix = prefix;
            this.Suffix = suffix;
            this.FileName = fileName;
        }
    }
}

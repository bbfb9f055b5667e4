/*
 * Runs a copied CombineFiles.exe under mono in a fresh temp folder and checks the files it writes
 * and what it prints. Each run gets an XML config that declares the databases Sales and Stock.
 * Each test passes its own files and outputs sections to Run, then asserts on the folder or the
 * console text.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace IXRIFEN.Tools.CombineFiles.Tests
{
    public class CombineFilesTests
    {
        /// <summary>
        /// Expected text is built with this so it matches the platform's line ending.
        /// </summary>
        private static readonly string nl = Environment.NewLine;

        // Runs a copy of CombineFiles.exe under mono in a new folder holding the config and the given
        // files (name, text, ...); returns that folder and what the program printed.
        private static (string Dir, string Output) Run(string config, params string[] files)
        {
            string dir = Directory.CreateTempSubdirectory("CombineFiles").FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "CombineFiles.exe"), Path.Combine(dir, "CombineFiles.exe"));
            File.WriteAllText(Path.Combine(dir, "CombineFiles.xml"),
                              "<configuration><dbs><db name='Sales'/><db name='Stock'/></dbs>" + config + "</configuration>");
            // Files come as name and text pairs, so an odd count throws on files[idx + 1].
            for (int idx = 0; idx < files.Length; idx += 2)
            {
                File.WriteAllText(Path.Combine(dir, files[idx]), files[idx + 1]);
            }

            ProcessStartInfo start = new ProcessStartInfo("mono", "CombineFiles.exe")
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            start.Environment["MONO_IOMAP"] = "all";
            using Process process = Process.Start(start);
            // With input closed, a key read by the program returns at once instead of waiting.
            process.StandardInput.Close();
            // Output is read to the end before waiting, so the child cannot block on a full pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (dir, output);
        }

        [Fact]
        public void MergesScriptsInListOrderAndReplacesOlderOutput()
        {
            (string dir, _) = Run("<files><file name=' b.sql '/><file name='a.sql'/></files>" +
                                  "<outputs><output prefix='' suffix='' name='out.sql'/></outputs>",
                                  "b.sql", "B", "a.sql", "A", "out.sql", new string('x', 200));

            // The name ' b.sql ' still finds b.sql. Each script is followed by two line breaks,
            // and two more end the file. The 200-character old out.sql is fully replaced.
            Assert.Equal("B" + nl + nl + "A" + nl + nl + nl + nl, File.ReadAllText(Path.Combine(dir, "out.sql")));
        }

        [Fact]
        public void RewritesBracketedDbNamesWithEachOutputsPrefixOrSuffix()
        {
            (string dir, _) = Run("<files><file name='a.sql'/></files><outputs><output prefix='Dev_' suffix='' name='dev.sql'/>" +
                                  "<output prefix='' suffix='_Test' name='test.sql'/></outputs>",
                                  "a.sql", "USE [Sales]; SELECT * FROM [Stock].[dbo].[T], [sales], Sales");

            // Only bracketed names matching a listed database in case are renamed, so [sales] and
            // bare Sales stay.
            Assert.Equal("USE [Dev_Sales]; SELECT * FROM [Dev_Stock].[dbo].[T], [sales], Sales",
                         File.ReadAllText(Path.Combine(dir, "dev.sql")).TrimEnd());
            Assert.Equal("USE [Sales_Test]; SELECT * FROM [Stock_Test].[dbo].[T], [sales], Sales",
                         File.ReadAllText(Path.Combine(dir, "test.sql")).TrimEnd());
        }

        /// <summary>
        /// The first case leaves out the suffix attribute. The second names a script that is not
        /// written.
        /// </summary>
        [Theory]
        [InlineData("a.sql", "", "Object reference not set")]
        [InlineData("missing.sql", " suffix=''", "missing.sql")]
        public void ReportsBrokenConfigOrMissingScriptWithoutWritingOutput(string script, string suffix, string message)
        {
            (string dir, string output) = Run("<files><file name='" + script + "'/></files>" +
                                              "<outputs><output prefix=''" + suffix + " name='out.sql'/></outputs>", "a.sql", "A");

            Assert.Contains(message, output);
            Assert.Contains("Please make sure the target file is Checked Out from Source control", output);
            Assert.EndsWith("Press any key to Continue ..." + nl, output);
            // A failed run leaves no output file.
            Assert.False(File.Exists(Path.Combine(dir, "out.sql")));
        }
    }
}

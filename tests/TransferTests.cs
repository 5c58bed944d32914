/*
 * Feeds the sample settings to two runs of the program, the second with one quantity changed, and
 * folds the printed submissions and deletions into the list of declarations left standing. A free
 * display, the run folder and a seeded portal.xml are set up first. A background task clicks OK
 * boxes throughout, and the finally block stops it and Xvfb. The test then requires exactly one
 * standing declaration per quarter of the second settings and a success line in the newest log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;

namespace sElogak.Tests
{
    /// <summary>
    /// Runs the program twice through stubs/start against the portal stand-in, under an Xvfb of its
    /// own, pressing OK on the program's message boxes.
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// Four parent steps up from the test binaries, where src/sample.xml and stubs/start are
        /// looked up.
        /// </summary>
        static readonly string top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        /// <summary>
        /// A fresh folder per test run, handed on as RUN_DIR; portal.xml is seeded there and
        /// Log_*.txt files are read back from it.
        /// </summary>
        static readonly string run = Path.Combine(Path.GetTempPath(), "elogak-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void SecondRunReplacesEachQuarterWithItsFigures()
        {
            string first = File.ReadAllText(Path.Combine(top, "src", "sample.xml")).Replace("<mSpeed>500</mSpeed>", "<mSpeed>200</mSpeed>");
            // The runs differ only in this one quantity; NotEqual fails early if the sample no
            // longer holds 5200.
            string second = first.Replace("<posothta>5200</posothta>", "<posothta>5300</posothta>");
            Assert.NotEqual(first, second);

            // The first display from 99 to 198 with neither socket nor lock file, so if :99 is
            // busy, :100 is taken; First throws when all are busy.
            int n = Enumerable.Range(99, 100).First(i => !File.Exists("/tmp/.X11-unix/X" + i) && !File.Exists("/tmp/.X" + i + "-lock"));
            // Set on this process, so Xvfb, the start script and xdotool, all started later,
            // inherit them.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
            Environment.SetEnvironmentVariable("RUN_DIR", run);
            // An earlier year's declaration stands first on the stand-in, before those of the runs.
            Directory.CreateDirectory(run);
            // Not printed by either run, so it never enters held.
            File.WriteAllText(Path.Combine(run, "portal.xml"), "<ArrayOfDeclaration><Declaration><values><string>2025</string><string>4ο Τρίμηνο</string><string>EL-41-0123</string></values><id>1</id><submitted>true</submitted></Declaration></ArrayOfDeclaration>");
            Process xvfb = Process.Start("Xvfb", ":" + n + " -screen 0 1280x1024x24");
            var done = new CancellationTokenSource();
            Task presser = Task.Run(() =>
            {
                while (!done.IsCancellationRequested)
                {
                    // Every second, clicks 10,10 inside each visible window titled exactly OK.
                    foreach (string w in Run("xdotool", "search --onlyvisible --name ^OK$").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        Run("xdotool", "mousemove --window " + w + " 10 10 click 1");
                    Thread.Sleep(1000);
                }
            });
            var held = new List<string>();
            try
            {
                // Submission adds a description and deletion removes one equal to it. If the
                // second run deletes a quarter's 5200 declaration and submits one with 5300, only
                // the 5300 line is left. Substring skips the 9 or 10 characters of the label,
                // colon and space.
                foreach (string line in Transfer(first).Concat(Transfer(second)))
                {
                    if (line.StartsWith("Υποβολή: ")) held.Add(line.Substring(9));
                    else if (line.StartsWith("Διαγραφή: ")) held.Remove(line.Substring(10));
                }
            }
            finally
            {
                // Runs even when a transfer fails, so the clicker and the display never outlive
                // the test.
                done.Cancel();
                presser.Wait();
                xvfb.Kill();
            }

            Step01Itm01[] items;
            using (TextReader reader = new StringReader(second))
                items = ((elgak)new XmlSerializer(typeof(elgak)).Deserialize(reader)).Step01.itm01;
            // Any extra, duplicate or leftover first-run line breaks either the count or
            // Assert.Single.
            Assert.Equal(items.Length, held.Count);
            foreach (Step01Itm01 item in items)
                Assert.Single(held, h => Regex.IsMatch(h, Pattern(item)));
            // Takes the log file whose name sorts last.
            string[] log = File.ReadAllLines(Directory.GetFiles(run, "Log_*.txt").Max());
            // closeApplication logs one line more after the success line.
            Assert.EndsWith("Η διαδικασία ολοκληρώθηκε με επιτυχία!", log[log.Length - 2]);
        }

        /// <summary>
        /// What the stand-in prints for a declaration of the quarter: its header with a unit chosen,
        /// then each month with its figures and buyers, in the order that the settings give them.
        /// </summary>
        static string Pattern(Step01Itm01 item)
        {
            // Anchored on both ends. The unit is any text without a colon; months are joined by "
            // | ", each as its eleven fields then one "[tax number, any name, organic, quantity,
            // value]" per buyer.
            return "^" + Regex.Escape(item.etos + " " + item.trimhno + " ") + "[^:]+: " + string.Join(" \\| ", item.mhniaia.Select(m =>
                Regex.Escape(string.Join(" ", m.mhnas, m.proion, m.posothta, m.arithmos_zvvn, m.protos_agorasths, m.mh_bio, m.bio, m.posothta_meta, m.neara_zva, m.oikiakh, m.katastrofh))
                + string.Concat(m.agorasths.Select(a => " \\[" + Regex.Escape(a.afm_agorasth) + " [^\\]]* " + Regex.Escape(string.Join(" ", a.bio, a.posothta, a.axia)) + "\\]")))) + "$";
        }

        static string[] Transfer(string settings)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, settings);
            Process start = Process.Start(new ProcessStartInfo(Path.Combine(top, "stubs", "start"), file)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            });
            // Reading starts before the wait, so a full output pipe cannot stall the child.
            Task<string> output = start.StandardOutput.ReadToEndAsync();
            // 240000 ms is four minutes; the script gets TERM before the test fails.
            if (!start.WaitForExit(240000))
            {
                Run("kill", "-TERM " + start.Id);
                Assert.Fail("The run did not finish in four minutes");
            }
            File.Delete(file);
            return output.Result.Split('\n');
        }

        static string Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reads all output before waiting, so the child cannot block on a full pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }
}

/*
 * Runs the built console program end to end as a child process and checks the files it writes. A
 * helper makes a fresh temp folder holding the sample curves, pipes two answers through standard
 * input, asserts a zero exit code and the prompt text, and returns the folder. One test answers 3
 * and 5 and checks both output files against the sample and hand-worked values. The other answers
 * 3 and 2 and expects two matrix lines and no parameter rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleApplication1.Tests
{
    public class Module1Tests
    {
        // Starts the built program in a temp folder holding a copy of the sample, answers its two
        // prompts, and returns the folder. One run per process, since Main's counter is static.
        private static string Esegui(string risposte)
        {
            // A random folder name keeps each run's output files separate from every other run.
            string cartella = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(cartella);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "evacuationCurves.txt"), Path.Combine(cartella, "evacuationCurves.txt"));

            // The path is quoted so that a base directory containing spaces still reaches the
            // dotnet host as one argument.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "ConsoleApplication1.dll") + "\"");
            info.WorkingDirectory = cartella;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            Process processo = Process.Start(info);
            processo.StandardInput.Write(risposte);
            // Closing input makes any further read by the program see end of stream instead of
            // waiting.
            processo.StandardInput.Close();
            // Output is read to the end before WaitForExit so a full output pipe cannot stall the
            // child.
            string uscita = processo.StandardOutput.ReadToEnd();
            processo.WaitForExit();
            Assert.Equal(0, processo.ExitCode);
            Assert.Contains("Enter s parameter:", uscita);
            return cartella;
        }

        [Fact]
        public void CinqueCurveDannoTreRigheDiParametri()
        {
            string cartella = Esegui("3\n5\n");

            string[] campione = File.ReadAllLines(Path.Combine(cartella, "evacuationCurves.txt"));
            Assert.Equal(campione.Take(5), File.ReadAllLines(Path.Combine(cartella, "matrix.txt")));

            // Worked from the sample by hand. First line: last-column means 97 (3 curves) and
            // 98.5 (2 curves); SDs 3 (97, 100, 94) and sqrt(4.5) (97, 100).
            decimal[,] attesi =
            {
                { (98.5m - 97m) / 97m, (3m - 2.1213203435596m) / 3m, 0.0114977323008m, 0.0606221325021m, 0.0004976649999m },
                { 0.0051282051282m, 0.1338934190277m, 0.0207866309055m, 0.0341075965388m, 0.0002329139805m },
                { 0.0030864197531m, 0.1081832770073m, 0.0055503713520m, 0.0097774990655m, 0.0000166163984m },
            };
            string[] righe = File.ReadAllLines(Path.Combine(cartella, "parameters.txt"));
            Assert.Equal(3, righe.Length);
            for (int riga = 0; riga < 3; riga++)
            {
                string[] campi = righe[riga].Split('\t');
                Assert.Equal(5, campi.Length);
                for (int colonna = 0; colonna < 5; colonna++)
                    Assert.True(Math.Abs(decimal.Parse(campi[colonna]) - attesi[riga, colonna]) < 1e-11m,
                        "row " + riga + ", measure " + colonna + ": " + campi[colonna]);
            }
        }

        [Fact]
        public void DueCurveNonDannoParametri()
        {
            string cartella = Esegui("3\n2\n");

            Assert.Equal(2, File.ReadAllLines(Path.Combine(cartella, "matrix.txt")).Length);
            // Reading the file also requires that it exists, because ReadAllText throws on a
            // missing file.
            Assert.Equal("", File.ReadAllText(Path.Combine(cartella, "parameters.txt")));
        }
    }
}

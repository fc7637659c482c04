/*
 * Copies evacuation curves one line at a time from evacuationCurves.txt into matrix.txt, and once
 * matrix.txt holds at least three rows it computes five convergence measures and appends them as
 * one tab-separated line to parameters.txt. On each pass apertura re-reads matrix.txt and fills
 * the shared static fields valore, numeroRighe and numeroColonne, which ottieniParametri then
 * reads. The measures compare column means over growing row prefixes ending at the last,
 * second-to-last and third-to-last rows: relative changes in the last column's mean and SD, the
 * relative size of the step between mean vectors, a projection ratio, and the cosine between lag-s
 * increment vectors.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ConsoleApplication1
{
    internal static class Module1
    {
        private static int inizioSerie;
        /// <summary>
        /// Set only by apertura; every index computed in ottieniParametri depends on these, so
        /// apertura must run before them.
        /// </summary>
        private static short numeroRighe;
        private static short numeroColonne;
        /// <summary>
        /// Shared buffer: Main fills it with evacuationCurves.txt on each pass, and apertura then
        /// overwrites it with matrix.txt.
        /// </summary>
        private static string[] stringhe;
        /// <summary>
        /// Holds matrix.txt as numbers, rebuilt from scratch by apertura on each call.
        /// </summary>
        private static decimal[,] valore;
        /// <summary>
        /// Lag between the columns compared when building increment vectors in ottieniParametri.
        /// </summary>
        private static short parametroS = 0;
        private static short evacuationCurves = 0;
        /// <summary>
        /// Counts passes and also selects the evacuationCurves.txt line to copy, so it must start
        /// at zero.
        /// </summary>
        private static short contatore = 0;

        [STAThread]
        public static void Main()
        {
            // Both files are later opened in append mode, so truncating them here keeps one run's
            // rows from mixing with an earlier run's.
            File.WriteAllText(FileSystem.CurDir() + "/matrix.txt", "");
            File.WriteAllText(FileSystem.CurDir() + "/parameters.txt", "");
            Console.WriteLine("Enter s parameter:");
            parametroS = Conversions.ToShort(Console.ReadLine());
            Console.WriteLine("Enter number evacutaion curves:");
            evacuationCurves = Conversions.ToShort(Console.ReadLine());

            while (contatore < evacuationCurves)
            {
                contatore = checked((short)(contatore + 1));
                stringhe = File.ReadAllLines(FileSystem.CurDir() + "/evacuationCurves.txt", Encoding.ASCII);

                StreamWriter matrixWriter = new StreamWriter(FileSystem.CurDir() + "/matrix.txt", true);
                matrixWriter.WriteLine(stringhe[contatore - 1]);
                // Closing flushes the new row to disk before ottieniParametri re-reads matrix.txt
                // on the same pass.
                matrixWriter.Close();

                // Three rows is the least ottieniParametri can use, because it builds prefixes
                // ending at the last three rows; with 3 rows terzultimaRiga is 0.
                if (contatore > 2)
                {
                    decimal[] parametri = ottieniParametri();
                    StreamWriter parametersWriter = new StreamWriter(FileSystem.CurDir() + "/parameters.txt", true);
                    parametersWriter.WriteLine(
                        Conversions.ToString(parametri[0]) + "\t" +
                        Conversions.ToString(parametri[1]) + "\t" +
                        Conversions.ToString(parametri[2]) + "\t" +
                        Conversions.ToString(parametri[3]) + "\t" +
                        Conversions.ToString(parametri[4]));
                    parametersWriter.Close();
                }
            }
        }

        public static decimal[] ottieniParametri()
        {
            decimal[] risultato = new decimal[6];
            apertura();

            // Zero-based indices, so with 5 rows the prefixes end at rows 4, 3 and 2.
            short ultimaColonna = checked((short)(numeroColonne - 1));
            short ultimaRiga = checked((short)(numeroRighe - 1));
            short penultimaRiga = checked((short)(numeroRighe - 2));
            short terzultimaRiga = checked((short)(numeroRighe - 3));

            decimal mediaUltima = restituisciMediaColonna(valore, ultimaColonna, ultimaRiga);
            decimal mediaPenultima = restituisciMediaColonna(valore, ultimaColonna, penultimaRiga);
            // Relative change of the last column's mean when one more row is included; a zero
            // mediaUltima makes decimal division throw DivideByZeroException.
            decimal variazioneMedia = Math.Abs((mediaUltima - mediaPenultima) / mediaUltima);

            decimal sdUltima = restituisciSDColonna(valore, ultimaColonna, ultimaRiga);
            decimal sdPenultima = restituisciSDColonna(valore, ultimaColonna, penultimaRiga);
            decimal variazioneSD = Math.Abs((sdUltima - sdPenultima) / sdUltima);

            decimal[] medieUltime = new decimal[numeroColonne];
            decimal[] mediePenultime = new decimal[numeroColonne];
            decimal[] medieTerzultime = new decimal[numeroColonne];
            decimal[] differenzeUltime = new decimal[numeroColonne];
            decimal[] differenzePenultime = new decimal[numeroColonne];

            for (int colonna = 0; colonna <= numeroColonne - 1; colonna++)
                medieUltime[colonna] = restituisciMediaColonna(valore, (short)colonna, ultimaRiga);
            for (int colonna = 0; colonna <= numeroColonne - 1; colonna++)
                mediePenultime[colonna] = restituisciMediaColonna(valore, (short)colonna, penultimaRiga);
            for (int colonna = 0; colonna <= numeroColonne - 1; colonna++)
                medieTerzultime[colonna] = restituisciMediaColonna(valore, (short)colonna, terzultimaRiga);
            for (int colonna = 0; colonna <= numeroColonne - 1; colonna++)
                differenzeUltime[colonna] = medieUltime[colonna] - mediePenultime[colonna];
            for (int colonna = 0; colonna <= numeroColonne - 1; colonna++)
                differenzePenultime[colonna] = mediePenultime[colonna] - medieTerzultime[colonna];

            // Norm of the step between successive mean vectors relative to the earlier vector's
            // norm. Example: mediePenultime (3,4) with norm 5 and medieUltime (3,4.5) give a step
            // of (0,0.5), so the ratio is 0.5/5 = 0.1.
            decimal moduloRelativoUltimo = modulo(differenzeUltime) / modulo(mediePenultime);
            decimal moduloRelativoPenultimo = modulo(differenzePenultime) / modulo(medieTerzultime);
            decimal variazioneModulo = Math.Abs(moduloRelativoUltimo - moduloRelativoPenultimo);

            // dot(u,v)/|v|² is the coefficient of u projected onto v, equal to 1 when u equals v.
            // It is computed in double, so an all-zero v gives NaN and Convert.ToDecimal throws
            // OverflowException.
            decimal proiezioneUltima = Convert.ToDecimal(
                Convert.ToDouble(prodottoScalare(medieUltime, mediePenultime)) /
                Math.Pow(Convert.ToDouble(modulo(mediePenultime)), 2));
            decimal proiezionePenultima = Convert.ToDecimal(
                Convert.ToDouble(prodottoScalare(mediePenultime, medieTerzultime)) /
                Math.Pow(Convert.ToDouble(modulo(medieTerzultime)), 2));
            decimal variazioneProiezione = Math.Abs(proiezioneUltima - proiezionePenultima);

            // Example: 10 columns with s = 3 give 7 increments, and index 0 is column 3's mean
            // minus column 0's. If s exceeds the column count the length is negative and array
            // creation throws OverflowException.
            int lunghezzaIncrementi = checked(numeroColonne - parametroS);
            decimal[] incrementiUltimi = new decimal[lunghezzaIncrementi];
            decimal[] incrementiPenultimi = new decimal[lunghezzaIncrementi];
            decimal[] incrementiTerzultimi = new decimal[lunghezzaIncrementi];

            for (int indice = 0; indice <= lunghezzaIncrementi - 1; indice++)
            {
                incrementiUltimi[indice] = medieUltime[indice + parametroS] - medieUltime[indice];
                incrementiPenultimi[indice] = mediePenultime[indice + parametroS] - mediePenultime[indice];
                incrementiTerzultimi[indice] = medieTerzultime[indice + parametroS] - medieTerzultime[indice];
            }

            // Cosine of the angle between consecutive increment vectors: the dot product divided
            // by the square root of the product of their squared norms. It is 1 when they point
            // the same way.
            decimal correlazioneUltima = Convert.ToDecimal(
                Convert.ToDouble(prodottoScalare(incrementiUltimi, incrementiPenultimi)) /
                Math.Pow(Convert.ToDouble(prodottoScalare(incrementiUltimi, incrementiUltimi) * prodottoScalare(incrementiPenultimi, incrementiPenultimi)), 0.5));
            decimal correlazionePenultima = Convert.ToDecimal(
                Convert.ToDouble(prodottoScalare(incrementiPenultimi, incrementiTerzultimi)) /
                Math.Pow(Convert.ToDouble(prodottoScalare(incrementiPenultimi, incrementiPenultimi) * prodottoScalare(incrementiTerzultimi, incrementiTerzultimi)), 0.5));
            decimal variazioneCorrelazione = Math.Abs(correlazioneUltima - correlazionePenultima);

            risultato[0] = variazioneMedia;
            risultato[1] = variazioneSD;
            risultato[2] = variazioneModulo;
            risultato[3] = variazioneProiezione;
            risultato[4] = variazioneCorrelazione;
            return risultato;
        }

        public static void apertura()
        {
            // Re-reads the whole file on each call, so every row appended so far is included.
            stringhe = File.ReadAllLines(FileSystem.CurDir() + "/matrix.txt", Encoding.ASCII);
            numeroRighe = checked((short)stringhe.Length);
            numeroColonne = checked((short)stringhe[0].Split(new char[] { '\t' }).Length);
            // The extra row and column stay zero, because the fill loops and the row-prefix loops
            // stop at numeroRighe - 1 and numeroColonne - 1.
            valore = new decimal[numeroRighe + 1, numeroColonne + 1];

            for (int riga = 0; riga <= numeroRighe - 1; riga++)
            {
                string[] campi = stringhe[riga].Split(new char[] { '\t' });
                for (int colonna = 0; colonna <= numeroColonne - 1; colonna++)
                    valore[riga, colonna] = Conversions.ToDecimal(campi[colonna]);
            }
        }

        public static decimal restituisciMediaColonna(decimal[,] matrice, short colonna, short ultimaRiga)
        {
            decimal somma = 0m;
            for (int riga = 0; riga <= ultimaRiga; riga++)
                somma += matrice[riga, colonna];
            // The divisor is ultimaRiga + 1 because the row index is inclusive.
            return somma / new decimal(checked(ultimaRiga + 1));
        }

        public static decimal restituisciSDColonna(decimal[,] matrice, short colonna, short ultimaRiga)
        {
            // Deviations are taken from the mean of the same row prefix. With ultimaRiga 0 the
            // final divisor would be zero, but ottieniParametri only passes the last two row
            // indices, and these are at least 1.
            decimal media = restituisciMediaColonna(matrice, colonna, ultimaRiga);
            decimal sommaQuadrati = 0m;
            for (int riga = 0; riga <= ultimaRiga; riga++)
                sommaQuadrati = new decimal(Convert.ToDouble(sommaQuadrati) + Math.Pow(Convert.ToDouble(matrice[riga, colonna] - media), 2d));
            // Sample SD with n - 1 in the divisor, since ultimaRiga is the last index. For rows
            // 0..2 it divides by 2. Squares are summed in double and converted back each step.
            return new decimal(Math.Pow(Convert.ToDouble(sommaQuadrati / new decimal(ultimaRiga)), 0.5));
        }

        /// <summary>
        /// Euclidean norm.
        /// </summary>
        public static decimal modulo(decimal[] matrice)
        {
            // Each partial sum passes through double and back, so the result has double precision;
            // a value too large for decimal makes new decimal throw OverflowException.
            decimal sommaQuadrati = 0m;
            for (int indice = 0; indice <= matrice.Length - 1; indice++)
                sommaQuadrati = new decimal(Convert.ToDouble(sommaQuadrati) + Math.Pow(Convert.ToDouble(matrice[indice]), 2d));
            return new decimal(Math.Pow(Convert.ToDouble(sommaQuadrati), 0.5));
        }

        /// <summary>
        /// Loops over mat1's length, so mat2 must be at least as long; the arithmetic is exact
        /// decimal, unlike modulo.
        /// </summary>
        public static decimal prodottoScalare(decimal[] mat1, decimal[] mat2)
        {
            decimal prodotto = 0m;
            for (int indice = 0; indice <= mat1.Length - 1; indice++)
                prodotto += mat1[indice] * mat2[indice];
            return prodotto;
        }
    }
}

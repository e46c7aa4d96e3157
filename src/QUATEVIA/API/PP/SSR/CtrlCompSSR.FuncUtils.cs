/*
 * Rewrites the main result file from its ".retour" copy and writes a control file of errors, both
 * driven by the shared _INFOS_ERR error list. WriteResultsFile keeps a ".bak" copy of RHAFile,
 * then rebuilds RHAFile line by line from RHAFile + ".retour", changing three fields on records
 * linked to errors whose iNO_IGNR is not 1. WriteControlFileErr writes one line per error group to
 * _legDef_file using _finess, _period and _year. The ".retour" file must exist before
 * WriteResultsFile runs, and a successful run deletes it, so a second call fails on opening it.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;

using System;
using CtrlCompSSR.COMMUN;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        private void WriteResultsFile()
        {
            // The third argument lets a ".bak" left by an earlier run be overwritten.
            File.Copy(RHAFile, RHAFile + ".bak", true);

            StreamReader fileRHA = null;
            StreamWriter outfileRHA = null;

            string sGMD = "";
            string sCodeRetour = ""; // code retour GMD;
            string sIVA = "";
            string line = string.Empty;
            bool bEcrit = false;
            var buf = new StringBuilder();

            try
            {
                fileRHA = new StreamReader(RHAFile + ".retour", System.Text.Encoding.Default);
                outfileRHA = new StreamWriter(RHAFile, false, System.Text.Encoding.Default);

                // Errors with iNO_IGNR equal to 1 are dropped here, so they never mark a record in
                // the result file.
                var lstResult = _INFOS_ERR.FindAll(e => e.iNO_IGNR != 1);

                var lstRHS =
                    from e in lstResult
                    group e by new { e.iNumSem, e.iNumSeqRHS, e.Ligne } into g
                    select g;

                while ((line = fileRHA.ReadLine()) != null)
                {
                    // Blank lines are not copied, so the rewritten file has none.
                    if (line.Trim().Length > 0)
                    {
                        InfosRHA curr = InfosRHA.Parse(line);

                        if (lstRHS.Where(e => e.Key.Ligne <= curr.Ligne).Where(e => e.Key.Ligne >= curr.iLigDeb).Count() > 0)
                        {
                            if (!curr.sGMD.StartsWith("CR-BMS"))
                            {
                                // On a marked record, a GMD value that does not start with
                                // "CR-BMS" becomes blanks over the field's whole width.
                                sGMD = new string(' ', InfosRHA.iTAILLE_GMD);
                            }
                            else
                                sGMD = curr.sGMD;

                            // Only on marked records is "9999" turned into "9990"; any other code
                            // is kept as read.
                            if (curr.sCodeRetour == "9999")
                            {
                                sCodeRetour = "9990";
                            }
                            else
                                sCodeRetour = curr.sCodeRetour;

                            // Every marked record gets an IVA flag of "1", whatever it held
                            // before, padded to the field's width.
                            sIVA = "1".PadRight(InfosRHA.iTAILLE_IVA);
                        }
                        else
                        {
                            sGMD = curr.sGMD;
                            sCodeRetour = curr.sCodeRetour;
                            sIVA = curr.sIVA;
                        }

                        // The output keeps the first 27 characters and everything from position 40
                        // on, and puts the new GMD, return code and IVA between them.
                        buf.Append(line.Substring(0, 27));
                        buf.Append(sGMD);
                        buf.Append(sCodeRetour);
                        buf.Append(sIVA);
                        buf.Append(line.Substring(40));

                        outfileRHA.WriteLine("{0}", buf.ToString());
                        // The builder is cleared so each line starts empty.
                        buf.Remove(0, buf.Length);
                    }
                }
                bEcrit = true;
            }
            catch (Exception e)
            {
                throw new Exception("Ecriture du fichier de résultat principal" + Environment.NewLine + e.Message, e.InnerException);
            }
            finally
            {
                if (fileRHA != null)
                {
                    fileRHA.Close();
                }

                if (outfileRHA != null) { outfileRHA.Close(); }

                // The ".retour" file is deleted only once the rewrite has succeeded.
                if (bEcrit && File.Exists(RHAFile + ".retour")) { File.Delete(RHAFile + ".retour"); }
            }
        }

        private void WriteControlFileErr()
        {
            // The writer is created before the try, so a failure opening the file is not wrapped
            // with the message below.
            StreamWriter fileErr = new StreamWriter(_legDef_file, false, System.Text.Encoding.Default);

            try
            {
                // Unlike the result file, this file takes all errors, ignored ones included;
                // because iNumSem is part of the key, one RHA and RHS pair spread over two weeks
                // gives two lines.
                var lst_rhs = from e in _INFOS_ERR
                              group e by new { e.sNumSeqRHA, e.iNumSeqRHS, e.iNumSem } into g
                              select g;
                var distinct = lst_rhs.Select(e => e).Distinct();
                var lst = distinct.OrderBy(e => e.Key.sNumSeqRHA).ThenBy(e => e.Key.iNumSeqRHS);

                foreach (var rhs in lst)
                {
                    // Example: period 3 gives "03", sequence 42 gives "00042", and sNumSeqRHA is
                    // right-aligned in 7 characters. The error count is not padded, so its width
                    // grows with the count.
                    fileErr.Write("{0}{1}{2}{3}{4}{5}", _finess,
                        _period.ToString().PadLeft(2, '0'), _year, rhs.Key.sNumSeqRHA.ToString().PadLeft(7, ' '),
                        rhs.Key.iNumSeqRHS.ToString("00000"), rhs.Count());

                    // The error codes follow the count, sorted and written with no separator.
                    foreach (var tra in rhs.OrderBy(e => e.sCode_Err))
                    {
                        fileErr.Write("{0}", tra.sCode_Err);
                    }
                    fileErr.WriteLine();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Génération du fichier de contrôle" + Environment.NewLine + e.Message, e.InnerException);
            }
            finally
            {
                if (fileErr != null) { fileErr.Close(); }
            }
        }

        /// <summary>
        /// Returns 1 if gFinAnnee/gSemaine comes after the ISO year and week of gDate, -1 if
        /// before, and 0 if the same. This takes the first four digits of CalculNumSem's result as
        /// the year and the next two as the week.
        /// </summary>
        private Int32 CompareSemaines(string gDate, int gSemaine, string gFinAnnee)
        {
            Int32 Res = 0;

            try
            {
                Int32 IlNumSem = commun.AppelDllExternes.CalculNumSem(gDate);
                // Example: a result of 202407 gives year 2024 and week 7; with gFinAnnee "2024"
                // and gSemaine 9 the method returns 1. A result shorter than six digits makes
                // Substring throw.
                int semaineGauche = Convert.ToInt32(IlNumSem.ToString().Substring(4, 2));
                int anneeGauche = Convert.ToInt32(IlNumSem.ToString().Substring(0, 4));

                // A gFinAnnee that is not numeric makes Convert.ToInt32 throw a FormatException.
                if (Convert.ToInt32(gFinAnnee) > anneeGauche)
                {
                    Res = 1;
                }
                else if (Convert.ToInt32(gFinAnnee) < anneeGauche)
                {
                    Res = -1;
                }
                else if (Convert.ToInt32(gFinAnnee) == anneeGauche)
                {
                    if (gSemaine > semaineGauche)
                    {
                        Res = 1;
                    }
                    else if (gSemaine < semaineGauche)
                    {
                        Res = -1;
                    }
                    else if (gSemaine == semaineGauche)
                    {
                        Res = 0;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return Res;
        }
    }
}

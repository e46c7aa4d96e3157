/*
 * Writes the results of an SSR control run to two text files: a summary of error and alert counts
 * by category, and a detailed file with one line per stay. The caller sets the public properties
 * (both file paths, the Finess, period, year and the error and alert lists), then calls GenereLog.
 * GenereLog writes the summary file first and the detailed file second. The summary filters the
 * two lists against the code sets held by GENRHACodesErreurs and counts matches per code, while
 * the detailed file uses the error list only. A failure in the summary file stops the detailed
 * file from being written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
 
using System.IO;

namespace CtrlCompSSR.DOMAINE
{
    /// <summary>
    /// Fabrique les réulstats du contrôle et les places dans des fichiers.
    /// Un fichier général (pour toutes les erreurs), un fichier détaillé (une ligne par sejour)
    /// </summary>
    public class Log
    {

        #region variables privées

        /// <summary>
        /// Written as the first field of every detailed line.
        /// </summary>
        private string _sFiness;
        /// <summary>
        /// Written zero-padded to two digits in the detailed file, so 3 becomes "03".
        /// </summary>
        private int _iPeriode;
        private string _sAnnee;
        /// <summary>
        /// Output path of the summary file, overwritten on each run.
        /// </summary>
        private string _sNomLogGeneral;
        /// <summary>
        /// Output path of the detailed file, overwritten on each run.
        /// </summary>
        private string _sNomLogDetaille;
        /// <summary>
        /// Errors feeding both files. The constructor leaves this null, so it must be assigned
        /// before GenereLog or the LINQ filters throw ArgumentNullException.
        /// </summary>
        private List<COMMUN.ErreurSSR> _OlstErr;
        /// <summary>
        /// Alerts feeding the summary only. Like the error list, it must be assigned before
        /// GenereLog.
        /// </summary>
        private List<COMMUN.ErreurSSR> _OlstAlerte;

        #endregion

        #region prop pub

        public string sFiness
        {
            get { return _sFiness; }
            set { _sFiness = value; }
        }

        public int iPeriode
        {
            get { return _iPeriode; }
            set { _iPeriode = value; }
        }

        public string sAnnee
        {
            get { return _sAnnee; }
            set { _sAnnee = value; }
        }

        public string sNomLogGeneral
        {
            get { return _sNomLogGeneral; }
            set { _sNomLogGeneral = value; }
        }

        public string sNomLogDetaile
        {
            get { return _sNomLogDetaille; }
            set { _sNomLogDetaille = value; }
        }

        public List<COMMUN.ErreurSSR> OLstErr
        {
            get { return _OlstErr; }
            set { _OlstErr = value; }
        }

        public List<COMMUN.ErreurSSR> OLstAlerte
        {
            get { return _OlstAlerte; }
            set { _OlstAlerte = value; }
        }

        #endregion

        #region constructeur

        /// <summary>
        /// Sets the string fields to empty, but leaves the lists null and the period at zero;
        /// callers must set the paths and lists before generating.
        /// </summary>
        public Log()
        {
            this._sFiness = string.Empty;
            this._sAnnee = string.Empty;
            this._sNomLogGeneral = string.Empty;
            this._sNomLogDetaille = string.Empty;
        }

        #endregion

        #region métodes publiques

        /// <summary>
        /// Génère les logs suite à un contrôle
        /// </summary>
        public void GenereLog()
        {
            // Both files are written in sequence inside one try, so an exception from either one
            // reaches the same handler.
            try
            {
                #region Création fichier général
                // Runs first; if it throws, the detailed file is never created or overwritten.
                this.GenereFichierGeneral();
                #endregion
                #region Création fichier détaillé
                this.GenereFichierDetaille();
                #endregion
            }
            catch(Exception eErr)
            {
                // Wraps any failure in a new exception whose message adds the original message
                // after a two-line explanation.
                throw new Exception("Impossible d'enregistrer récapitulatif des erreurs dans log récapitulatif "+ Environment.NewLine +  "ou des erreurs dans log detaillé" + Environment.NewLine + eErr.Message, eErr.InnerException);
            }
        }

        #endregion

        #region méthodes privées

        /// <summary>
        /// Writes the summary file as five blocks: rejected stays, consistency anomalies,
        /// consistency alerts, compatibility anomalies and compatibility alerts. Each block writes
        /// a total line, then one line per listed code, but only for codes with at least one match.
        /// </summary>
        private void GenereFichierGeneral()
        {
            #region variables loca
            // Opened with append set to false, so an existing file is replaced; the platform
            // default encoding is used.
            StreamWriter oSws = new StreamWriter(this._sNomLogGeneral, false, Encoding.Default);
            List<COMMUN.ErreurSSR> lstErrs = null;
            #endregion
            try
            {
                #region En-tête du fichier
                oSws.WriteLine("Résultat du contrôle Compatibilité et cohérence des données produites pour le PMSI - HOSPIT SSR");
                oSws.WriteLine("---------------------------------------------------------------------------------------------");
                oSws.WriteLine();
                // DateTime.Now.ToString() formats with the current culture.
                oSws.WriteLine("Date et heure d'exécution (format DD/MM/YYYY) : {0}", System.DateTime.Now.ToString());
                oSws.WriteLine("CtrlCompSSR v{0}", COMMUN.OConfig.AssemblyVersion);
                oSws.WriteLine("BDD : SSR");
                oSws.WriteLine();
                #endregion

                #region Synthèse
                oSws.WriteLine("synthese");
                #endregion

                #region 1. Séjours refusés (RHS)
                // Only errors whose code is in OLstErrStab; the per-code counts below are taken
                // from this subset, so a code is counted here only if that set also contains it.
                lstErrs = this.ListeErreursStab();
                oSws.WriteLine("err=1;nb={0}", lstErrs.Count);
                if (lstErrs.Count > 0)
                {
                    oSws.WriteLine("erreur=Séjours refusés (RHS)");
                }
                #endregion

                #region 113
                var ErrCIN = lstErrs.Where(s => s.sCode_Err == "113");
                var lstErrCIN = ErrCIN.ToList();
                if (lstErrCIN.Count > 0)
                {
                    oSws.WriteLine("err=113;nb={0}", lstErrCIN.Count);
                }
                #endregion

                #region 114
                var ErrCIP = lstErrs.Where(s => s.sCode_Err == "114");
                var lstErrCIP = ErrCIP.ToList();
                if (lstErrCIP.Count > 0)
                {
                    oSws.WriteLine("err=114;nb={0}", lstErrCIP.Count);
                }
                #endregion

                #region 211
                var Err211 = lstErrs.Where(s => s.sCode_Err == "211");
                var lstErr211 = Err211.ToList();
                if (lstErr211.Count > 0)
                {
                    oSws.WriteLine("err=211;nb={0}", lstErr211.Count);
                }
                #endregion

                #region 213
                var Err213 = lstErrs.Where(s => s.sCode_Err == "213");
                var lstErr213 = Err213.ToList();
                if (lstErr213.Count > 0)
                {
                    oSws.WriteLine("err=213;nb={0}", lstErr213.Count);
                }
                #endregion

                #region 214
                var Err214 = lstErrs.Where(s => s.sCode_Err == "214");
                var lstErr214 = Err214.ToList();
                if (lstErr214.Count > 0)
                {
                    oSws.WriteLine("err=214;nb={0}", lstErr214.Count);
                }
                #endregion

                #region 215
                var Err215 = lstErrs.Where(s => s.sCode_Err == "215");
                var lstErr215 = Err215.ToList();
                if (lstErr215.Count > 0)
                {
                    oSws.WriteLine("err=215;nb={0}", lstErr215.Count);
                }
                #endregion

                oSws.WriteLine();
                oSws.WriteLine();

                #region 2. Anomalies de cohérence
                // Clearing only empties the list returned by the previous helper, which is a new
                // list built by ToList, so the source lists are untouched.
                lstErrs.Clear();
                lstErrs = this.ListeErreursCohSej();
                oSws.WriteLine("anomalies");
                // The anomaly total is the error count minus the alert count for the same code
                // set. For example, 10 matching errors and 3 matching alerts give nb=7.
                oSws.WriteLine("err=200;nb={0}", lstErrs.Count - this.ListeAlertesCohSej().Count);
                int iNbErrs = lstErrs.Count;
                // This test and the blank line further down use the raw error count, not the
                // difference written above.
                if (lstErrs.Count > 0)
                {
                    oSws.WriteLine("erreur=Séjours en anomalie de cohérence");
                }

                var Err216 = lstErrs.Where(s => s.sCode_Err == "216");
                var lstErr216 = Err216.ToList();
                if (lstErr216.Count > 0)
                {
                    oSws.WriteLine("err=216;nb={0}", lstErr216.Count);
                }

                var Err217 = lstErrs.Where(s => s.sCode_Err == "217");
                var lstErr217 = Err217.ToList();
                if (lstErr217.Count > 0)
                {
                    oSws.WriteLine("err=217;nb={0}", lstErr217.Count);
                }

                var Err315 = lstErrs.Where(s => s.sCode_Err == "315");
                var lstErr315 = Err315.ToList();
                if (lstErr315.Count > 0)
                {
                    oSws.WriteLine("err=315;nb={0}", lstErr315.Count);
                }

                var Err505 = lstErrs.Where(s => s.sCode_Err == "505");
                var lstErr505 = Err505.ToList();
                if (lstErr505.Count > 0)
                {
                    oSws.WriteLine("err=505;nb={0}", lstErr505.Count);
                }

                var Err506 = lstErrs.Where(s => s.sCode_Err == "506");
                var lstErr506 = Err506.ToList();
                if (lstErr506.Count > 0)
                {
                    oSws.WriteLine("err=506;nb={0}", lstErr506.Count);
                }

                if (iNbErrs != 0)
                {
                    oSws.WriteLine();
                }
                #endregion

                #region 3. Alertes de cohérence
                lstErrs.Clear();
                // Alerts use the same OLstErrCohSej code set as the errors, read from OLstAlerte
                // instead.
                lstErrs = this.ListeAlertesCohSej();
                oSws.WriteLine("alerte=200;nb={0}", lstErrs.Count);
                if (lstErrs.Count > 0)
                {
                    oSws.WriteLine("alerte=Séjours en alerte de cohérence");
                }

                var Err518 = lstErrs.Where(s => s.sCode_Err == "518");
                var lstErr518 = Err518.ToList();
                if (lstErr518.Count > 0)
                {
                    oSws.WriteLine("err=518;nb={0}", lstErr518.Count);
                }

                var Err519 = lstErrs.Where(s => s.sCode_Err == "519");
                var lstErr519 = Err519.ToList();
                if (lstErr519.Count > 0)
                {
                    oSws.WriteLine("err=519;nb={0}", lstErr519.Count);
                }

                oSws.WriteLine();
                oSws.WriteLine();
                #endregion

                #region 4. Anomalies de compatibilité
                lstErrs.Clear();
                // Compatibility block: errors whose code is in OLstErrCohInter, with a total again
                // reduced by the matching alert count.
                lstErrs = this.ListeErreursCohInter();
                oSws.WriteLine("compatibilite");
                oSws.WriteLine("err=300;nb={0}", lstErrs.Count - this.ListeAlertesCohInter().Count);
                iNbErrs = lstErrs.Count;
                if (lstErrs.Count > 0)
                {
                    oSws.WriteLine("erreur=Séjours en anomalie de compatibilité");
                }

                var Err523 = lstErrs.Where(s => s.sCode_Err == "523");
                // Groups the 523 errors by sNumSeqRHA, so the group count is the number of
                // distinct RHA sequence numbers involved.
                var GrpErr523 = Err523.GroupBy(s => s.sNumSeqRHA).Select(r => r);
                var lstErr523 = Err523.ToList();
                if (lstErr523.Count > 0)
                {
                    // nb counts every 523 error, nbrha counts RHA numbers. For example, three
                    // errors on RHA "1" and one on RHA "2" give nb=4;nbrha=2.
                    oSws.WriteLine("err=523;nb={0};nbrha={1}", lstErr523.Count, GrpErr523.Distinct().Count().ToString());
                }

                if (iNbErrs != 0)
                {
                    oSws.WriteLine();
                }
                #endregion

                #region 5. Alertes de compatibilité
                lstErrs.Clear();
                // Alert counterpart of the compatibility block, filtered on the same
                // OLstErrCohInter code set.
                lstErrs = this.ListeAlertesCohInter();
                oSws.WriteLine("alerte=300;nb={0}", lstErrs.Count);
                if (lstErrs.Count > 0)
                {
                    oSws.WriteLine("alerte=Séjours en alerte de compatibilité");
                }

                var Err544 = lstErrs.Where(s => s.sCode_Err == "544");
                // Same grouping as for 523, giving the distinct RHA count written on the 544 line.
                var GrpErr544 = Err544.GroupBy(s => s.sNumSeqRHA).Select(r => r);
                var lstErr544 = Err544.ToList();
                if (lstErr544.Count > 0)
                {
                    oSws.WriteLine("err=544;nb={0};nbrha={1}", lstErr544.Count, GrpErr544.Distinct().Count().ToString());
                }

                oSws.WriteLine();
                #endregion
            }
            catch (Exception eErr)
            {
                throw eErr;
            }
            finally
            {
                // Closes the writer on success and on failure, so the file handle is released and
                // buffered text is flushed before an exception leaves the method.
                if (oSws != null)
                {
                    oSws.Close();
                    oSws.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a new list of errors whose code belongs to OLstErrStab; an empty result gives a
        /// count of zero rather than null.
        /// </summary>
        private List<COMMUN.ErreurSSR> ListeErreursStab()
        {
            var Errs = this._OlstErr.Where(s => QUATEVIA.API.PP.SSR.GENRHACodesErreurs.OLstErrStab.Contains(s.sCode_Err));

            return Errs.ToList();
        }

        /// <summary>
        /// Errors whose code belongs to OLstErrCohSej.
        /// </summary>
        private List<COMMUN.ErreurSSR> ListeErreursCohSej()
        {
            var Errs = this._OlstErr.Where(s => QUATEVIA.API.PP.SSR.GENRHACodesErreurs.OLstErrCohSej.Contains(s.sCode_Err));

            return Errs.ToList();
        }

        /// <summary>
        /// Alerts whose code belongs to OLstErrCohSej; also called by the anomaly block to compute
        /// its reduced total.
        /// </summary>
        private List<COMMUN.ErreurSSR> ListeAlertesCohSej()
        {
            var Errs = this._OlstAlerte.Where(s => QUATEVIA.API.PP.SSR.GENRHACodesErreurs.OLstErrCohSej.Contains(s.sCode_Err));

            return Errs.ToList();
        }

        /// <summary>
        /// Errors whose code belongs to OLstErrCohInter.
        /// </summary>
        private List<COMMUN.ErreurSSR> ListeErreursCohInter()
        {
            var Errs = this._OlstErr.Where(s => QUATEVIA.API.PP.SSR.GENRHACodesErreurs.OLstErrCohInter.Contains(s.sCode_Err));

            return Errs.ToList();
        }

        /// <summary>
        /// Alerts whose code belongs to OLstErrCohInter; also used to reduce the compatibility
        /// anomaly total.
        /// </summary>
        private List<COMMUN.ErreurSSR> ListeAlertesCohInter()
        {
            var Errs = this._OlstAlerte.Where(s => QUATEVIA.API.PP.SSR.GENRHACodesErreurs.OLstErrCohInter.Contains(s.sCode_Err));

            return Errs.ToList();
        }

        /// <summary>
        /// Writes one line per group of errors sharing stay number, RHS sequence and RHA sequence.
        /// Alerts do not appear in this file.
        /// </summary>
        private void GenereFichierDetaille()
        {
            // Replaces any existing file at the detailed path, with the same encoding as the
            // summary.
            StreamWriter oSwd = new StreamWriter(this._sNomLogDetaille, false, Encoding.Default);
            try
            {
                // The key includes sNumSeqRHA, but that value is not printed. A stay and RHS with
                // errors on two RHA numbers therefore yield two lines with the same visible
                // prefix.
                var Errs = this._OlstErr.GroupBy(error => new { sNumSej = error.sNumSej, iNumSeqRHS = error.iNumSeqRHS, sNumSeqRHA = error.sNumSeqRHA });
                // Sorted by stay number as a string, then by RHS sequence; groups that tie on both
                // keep their grouping order, because OrderBy is stable.
                var Errsdist = Errs.Select(ErrsTri => ErrsTri).Distinct().OrderBy(f => f.Key.sNumSej).ThenBy(g => g.Key.iNumSeqRHS);

                foreach (var Err in Errsdist)
                {
                    // Prefix layout: Finess;period;year;stay padded left with spaces to seven
                    // characters;RHS sequence, then a comma, the number of errors in the group and
                    // a tab. For example, stay "123", RHS 2 and three errors give "…;    123;2,3"
                    // followed by a tab.
                    oSwd.Write("{0};{1};{2};{3};{4},{5}\t",
                        this._sFiness, this._iPeriode.ToString().PadLeft(2, '0'), this._sAnnee, Err.Key.sNumSej.ToString().PadLeft(7, ' '),
                        Err.Key.iNumSeqRHS.ToString(), Err.Count());

                    #region ecriture des erreurs
                    // Codes are written in ascending string order, each followed by a comma, so
                    // the line ends with a trailing comma, as in "113,211,505,".
                    foreach (var ores in Err.OrderBy(error => error.sCode_Err))
                    {
                        oSwd.Write("{0},", ores.sCode_Err);
                    }
                    #endregion

                    // Ends the line for this group once all its codes are written.
                    oSwd.WriteLine();
                }
            }
            catch (Exception eErr)
            {
                throw eErr;
            }
            finally
            {
                if (oSwd != null)
                {
                    oSwd.Close();
                    oSwd.Dispose();
                }
            }
        }

        #endregion
    }
}

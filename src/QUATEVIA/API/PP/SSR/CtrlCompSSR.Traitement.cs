/*
 * Runs the SSR stay-control pipeline, then writes a general and a detailed log. Traitement calls
 * the loading and checking steps in a fixed order; each step fills the shared _INFOS_ERR and
 * _ALERTES lists that later steps and the log read. Run_SSR_CON_1 raises an alert on stays whose
 * rehabilitation records overlap in date with another stay. Run_SSR_Analyse merges alerts into the
 * error list, rebuilds the SHA file with per-RHA-sequence CMC and GMD day totals, and writes the
 * control error file.
 */
using QUATEVIA.API.PP.COMMUN;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using CtrlCompSSR.COMMUN;
using CtrlCompSSR.DOMAINE;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        /// <summary>
        /// Needs _REF_INFOS_COH_INTER and _TRA already filled by the earlier steps of Traitement,
        /// and adds its results only to _ALERTES.
        /// </summary>
        private void Run_SSR_CON_1()
        {
            try
            {
                var collRehab = from o in _REF_INFOS_COH_INTER
                                where o.LRecupParamRehabA || o.LRecupParamRehabP
                                select o;

                // Keeps only stay numbers that have at least two flagged records, so a stay with a
                // single flagged record cannot take part in an overlap.
                var collInter = from o in collRehab
                                group o by o.sNumSej into gp
                                select new { sNumSej = gp.Key, iNb = gp.Count() } into res
                                where res.iNb > 1
                                select res.sNumSej;

                // collInter holds distinct keys, so each flagged record of a repeated stay appears
                // once here.
                var objNumSej =
                    from infosInterLst in collRehab
                    join collInterItem in collInter on infosInterLst.sNumSej equals collInterItem
                    select infosInterLst;
                var lstObjInterSelContention = new ArrayList();
                // Holds the selected records in a list so the candidate search below runs over a
                // filled collection rather than re-running the query for each outer record.
                var objInterCopy = new List<RefInfosCohInter>();
                foreach (var obj in objNumSej)
                {
                    objInterCopy.Add(obj);
                }

                foreach (RefInfosCohInter rhsRef in objNumSej.OrderBy(o => o.sNumSej).ThenBy(o => o.dDate_Ent_Sej))
                {
                    // Candidates carry the A flag, belong to another stay and enter on or between
                    // rhsRef's entry and exit dates, both bounds included.
                    var collSejContention = objInterCopy.Where(y => y.LRecupParamRehabA && y.sNumSej != rhsRef.sNumSej && (y.dDate_Ent_Sej >= rhsRef.dDate_Ent_Sej && y.dDate_Ent_Sej <= rhsRef.dDate_Sor_Sej));
                    foreach (var refObj in collSejContention.OrderBy(c => c.dDate_Ent_Sej))
                    {
                        if (refObj.sNumSej != rhsRef.sNumSej
                            && refObj.dDate_Ent_Sej >= rhsRef.dDate_Ent_Sej
                            && refObj.dDate_Ent_Sej <= rhsRef.dDate_Sor_Sej
                            )
                        {
                            // Both stay numbers go in, and duplicates are kept. For example, stay
                            // A from day 1 to day 10 and stay B entering on day 5 adds B then A.
                            lstObjInterSelContention.Add(refObj.sNumSej);
                            lstObjInterSelContention.Add(rhsRef.sNumSej);
                        }
                    }
                }
                // The join yields one row per matching _TRA entry, so a record whose stay appears
                // twice in _TRA produces two identical alerts.
                var collAlertDureeSejTraContention =
                    from refObjs in _REF_INFOS_COH_INTER
                    join tras in _TRA on refObjs.sNumSej equals tras.sNumSej
                    select new { refObjs.sNumSej, refObjs.iNumSeqRHS, refObjs.sNumSeqRHA, Tra = tras.sNumSej };

                foreach (var mem in collAlertDureeSejTraContention)
                {
                    if (lstObjInterSelContention.Contains(mem.sNumSej))
                    {
                        _ALERTES.Add(new ErreurSSR
                        {
                            iNumSeqRHS = mem.iNumSeqRHS,
                            sNumSej = mem.sNumSej,
                            sNumSeqRHA = mem.sNumSeqRHA,
                            sCode_Err = Properties.Resources.SSR2760
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message and ex.InnerException are carried into the new exception.
                throw new Exception(Properties.Resources.SSR2772 + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// The order matters: reference tables load before the coherence checks, and Run_SSR_CON_1
        /// must finish before Run_SSR_Analyse copies _ALERTES into _INFOS_ERR.
        /// </summary>
        public void Traitement()
        {
            try
            {
                verifierFichier();
                ChargerTablesReference();
                CoherenceSejSem();
                CoherenceSejJour();
                CoherenceJourUM();
                VerifierOblSejHebSplitter();
                RecupererInformationsActes();
                VerifierExclusions();
                CtrlSSR_IncompatibiliteDate();
                CtrlSSR_IncompatibiliteJourPresenceinterruption();
                Run_SSR_CON_1();
                Run_SSR_Analyse();
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // Runs on success and on failure, so a log is written with whatever errors and
                // alerts were gathered before an exception.
                SaveAndLoadLogRhs();
            }
        }

        /// <summary>
        /// Passes the current error and alert lists to Log.GenereLog; after Run_SSR_Analyse the
        /// alerts are present in both lists.
        /// </summary>
        private void SaveAndLoadLogRhs()
        {
            try
            {
                new Log
                {
                    sFiness = _finess,
                    sAnnee = _year,
                    iPeriode = _period,
                    sNomLogGeneral = _sNomLogG,
                    sNomLogDetaile = _sNomLogD,
                    OLstErr = _INFOS_ERR,
                    OLstAlerte = _ALERTES
                }.GenereLog();
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        private void Run_SSR_Analyse()
        {
            try
            {
                // Copies the alerts into the error list so the SHA rebuild and the control error
                // file see them as errors too.
                _INFOS_ERR.AddRange(_ALERTES);
                Run_SSR_SHA();
                WriteControlFileErr();
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds each non-blank SHA line as its first 42 characters, then the CMC and GMD
        /// distinct counts, then one day-total-plus-code block per CMC and per GMD.
        /// </summary>
        private void Run_SSR_SHA()
        {
            // The third argument lets the copy overwrite an existing file of that name.
            File.Copy(SHAFile, SHAFile + Properties.Resources.TRANSFERT002, true);
            StreamReader sr = null;
            StreamWriter sw = null;
            string strLine = string.Empty;
            StringBuilder strLineSave = new StringBuilder();
            InfosRHA[] infosRhaColl = null;
            try
            {
                // OfType drops any null result of Parse before the array is built.
                var arrayOfRhaColl = File.ReadAllLines(RHAFile, Encoding.Default);
                // Parse throws on a line shorter than 108 characters; the catch below wraps it.
                infosRhaColl = arrayOfRhaColl.Select(x => InfosRHA.Parse(x)).OfType<InfosRHA>().ToArray();

                sr = new StreamReader(SHAFile + Properties.Resources.TRANSFERT003, Encoding.Default);
                // Opened without append, so SHAFile is emptied before any line is written.
                sw = new StreamWriter(SHAFile, false, Encoding.Default);

                while ((strLine = sr.ReadLine()) != null)
                {
                    // Blank lines are skipped and do not appear in the rewritten file.
                    if (strLine.Trim().Length != 0)
                    {
                        var infosShaCurr = InfosSHA.Parse(strLine);
                        // Deferred query, re-run by each count and loop below; an SHA line with no
                        // matching RHA gets "00000" for both counts and no blocks.
                        var lstInfosRhaCurr = infosRhaColl
                            .Where(rh => rh.sNumSeqRHA.Equals(infosShaCurr.sNumSeqRHA))
                            .Select(rh => rh);

                        // Throws on a line shorter than 42 characters; the catch below wraps it.
                        strLineSave.Append(strLine.Substring(0, 42));

                        // Number of distinct non-empty sCMC values, zero-padded to 5 digits. For
                        // example, 3 categories gives "00003".
                        strLineSave.Append(lstInfosRhaCurr
                            .Select(rha => new { CmcCurr = rha.sCMC })
                            .Where(c => !string.IsNullOrEmpty(c.CmcCurr))
                            .Distinct()
                            .Count().ToString("D5"));

                        // Same rule as the CMC count above, applied to sGMD.
                        strLineSave.Append(lstInfosRhaCurr
                            .Select(rha => new { GmdCurr = rha.sGMD })
                            .Where(g => !string.IsNullOrEmpty(g.GmdCurr))
                            .Distinct()
                            .Count().ToString("D5"));

                        // Distinct keeps the first occurrence in input order, so the codes stay
                        // sorted after OrderBy.
                        var groupRhaCurrCmc = lstInfosRhaCurr
                            .Select(rha => new { CmcCurr = rha.sCMC })
                            .Where(c => !string.IsNullOrEmpty(c.CmcCurr))
                            .OrderBy(c => c.CmcCurr)
                            .Distinct();
                        foreach (var groupage in groupRhaCurrCmc)
                        {
                            var jnrsCmc = lstInfosRhaCurr
                                .Where(rha => rha.sNumSeqRHA.Equals(infosShaCurr.sNumSeqRHA) && rha.sCMC == groupage.CmcCurr)
                                .Select(rha => new { NbJrsCmc = rha.lJoursPres.Count });
                            // Sums presence days over every RHA with this code. For example, two
                            // RHA with CMC "08" holding 3 and 4 days append "00007" then "08".
                            strLineSave.Append(jnrsCmc.Sum(j => j.NbJrsCmc).ToString("D5") + groupage.CmcCurr);
                        }

                        var groupRhaCurrGmd = lstInfosRhaCurr
                            .Select(rha => new { GmdCurr = rha.sGMD })
                            .Where(g => !string.IsNullOrEmpty(g.GmdCurr))
                            .OrderBy(g => g.GmdCurr)
                            .Distinct();
                        foreach (var groupage in groupRhaCurrGmd)
                        {
                            var jnrsGmd = lstInfosRhaCurr
                                .Where(rha => rha.sNumSeqRHA.Equals(infosShaCurr.sNumSeqRHA) && rha.sGMD == groupage.GmdCurr)
                                .Select(rha => new { NbJrsGmd = rha.lJoursPres.Count });
                            strLineSave.Append(jnrsGmd.Sum(j => j.NbJrsGmd).ToString("D5") + groupage.GmdCurr);
                        }

                        sw.WriteLine(Properties.Resources.TRANSFERT004, strLineSave.ToString());
                        // Clears the builder so the next SHA line starts empty.
                        strLineSave.Remove(0, strLineSave.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Properties.Resources.TRANSFERT005 + Environment.NewLine + ex.Message, ex.InnerException);
            }
            finally
            {
                // Closing the writer here flushes the rebuilt file even when an exception was
                // raised.
                if (sr != null)
                    sr.Close();
                if (sw != null)
                    sw.Close();
                if (File.Exists(SHAFile + Properties.Resources.TRANSFERT009))
                {
                    File.Delete(SHAFile + Properties.Resources.TRANSFERT010);
                }
            }

        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using QUATEVIA.API.PP.SSR;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using QUATEVIA.COMMUN.SBISSR.Model;
using Avis_2017._05._28;
using CtrlCompSSR.ORA;
using CtrlCompSSR.REP.ANO;
using CtrlCompSSR.REP.ANO.PCEP.CDA;
using CtrlCompSSR.REP.ANO.PCEP.RHA;
using CtrlCompSSR.REP.ANO.PCEP.RHS;
using CtrlCompSSR.REP.ANO.PRH;
using CtrlCompSSR.REP.ANO.PRH.CDA;
using CtrlCompSSR.REP.ANO.PRH.RFA;
using CtrlCompSSR.REP.ANO.PRH.RHA;
using CtrlCompSSR.REP.ANO.PRH.RSA;
using CtrlCompSSR.REP.ANO.PRH.TRA;
using CtrlCompSSR.REP.SBIS;
using CtrlCompSSR.TRA.ATR;
using CtrlCompSSR.TRA.ATR.CDA;
using CtrlCompSSR.TRA.ATR.RHA;
using CtrlCompSSR.TRA.ATR.RSA;
using CtrlCompSSR.TRA.ATR.TRA;
using CtrlCompSSR.TRA.ATR.TRA.LDAP;
using ErreurSSR = CtrlCompSSR.COMMUN.ErreurSSR;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        /// <summary>
        /// Création des références d'informations de cohérence inter (jointure Trailer / ANO et référentiel de stabilité)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreerRefInfosCohInter()
        {
            var v_TRA = _TRA;
            var v_ANO = _ANO;
            var v_RefInfosCohInter = from InfoTRA in v_TRA
                                     join InfoANO in v_ANO
                                     on InfoTRA.SejNum equals InfoANO.SejNum
                                     group InfoTRA by new
                                     {
                                         // Only distinct key combinations survive the grouping, so
                                         // each combination of trailer and anomaly values gives at
                                         // most one reference row, however many stays share it.
                                         sEtaMftan = InfoTRA.EtaMtifan,
                                         sIntGpmt = (InfoANO.IntGpmt.ToUpper().CompareTo(COMMUN.tGPMT_DENTAIRE) == 0)
                                         ?
                                         COMMUN.tDENTAIRE
                                         :
                                         (InfoANO.IntGpmt.ToUpper().CompareTo(COMMUN.tGPMT_AUTREINTBIO) == 0)
                                         ?
                                         COMMUN.tAUTREINTBIO
                                         :
                                         InfoTRA.Rhs22,
                                         sIntPpsv = InfoANO.IntPpsv,
                                         sIntPsrad = InfoANO.IntPsrad,
                                         sIntPspsy = InfoTRA.IntPspsy
                                     } into Groupe
                                     select new
                                     {
                                         // The five keys are joined below as one pipe-separated
                                         // string; a null part becomes an empty string, so null
                                         // and empty values match each other.
                                         sEtaMftan = Groupe.Key.sEtaMftan,
                                         sIntGpmt = Groupe.Key.sIntGpmt,
                                         sIntPpsv = Groupe.Key.sIntPpsv,
                                         sIntPsrad = Groupe.Key.sIntPsrad,
                                         sIntPspsy = Groupe.Key.sIntPspsy
                                     }
                                         into RefInfosCoherences_Inter_RHS
                                         join RefInfosStab in _REF_INFOS_SEJ
                                         on
                                         RefInfosCoherences_Inter_RHS.sEtaMftan + "|" +
                                         RefInfosCoherences_Inter_RHS.sIntGpmt + "|" +
                                         RefInfosCoherences_Inter_RHS.sIntPpsv + "|" +
                                         RefInfosCoherences_Inter_RHS.sIntPsrad + "|" +
                                         RefInfosCoherences_Inter_RHS.sIntPspsy
                                         equals
                                         RefInfosStab.sEtaMftan + "|" +
                                         RefInfosStab.sIntGpmt + "|" +
                                         RefInfosStab.sIntPpsv + "|" +
                                         RefInfosStab.sIntPsrad + "|" +
                                         RefInfosStab.sIntPspsy
                                         where RefInfosStab.iStab == (int)ETABLRESS.TyETABLRESS._SSR_Actif
                                         select new CONTROLECOMP.RefInfosCohInter
                                         {
                                             // Only combinations whose reference row has the
                                             // active SSR stability status are kept.
                                             iEtaMftan = RefInfosCoherences_Inter_RHS.sEtaMftan,
                                             iIntGpmt = RefInfosCoherences_Inter_RHS.sIntGpmt,
                                             iIntPpsv = RefInfosCoherences_Inter_RHS.sIntPpsv,
                                             iIntPsrad = RefInfosCoherences_Inter_RHS.sIntPsrad,
                                             iIntPspsy = RefInfosCoherences_Inter_RHS.sIntPspsy
                                         };
            // ToArray runs the query at once, so later changes to the source collections do not
            // affect this array.
            _REF_INFOS_COH_INTER = v_RefInfosCohInter.ToArray();
        }

        /// <summary>
        /// Création des des la jointure entre le RHS au Trailer
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreerRefInfosCtrlCdArr()
        {
            var v_RHS = _RHS;
            var v_TRA = _TRA;
            // GetRefArrStat is called up to three times per joined pair; only pairs whose result
            // is one of the two stop-status codes are kept, and that same result is stored in
            // iRef.
            var v_RefInfosCtrlCdArr = from InfoRHS in v_RHS
                                      join InfoTRA in v_TRA
                                      on InfoRHS.SejNum equals InfoTRA.SejNum
                                      where (sCONTROLEARRET.CONTROLEARRET.GetRefArrStat(InfoRHS, InfoTRA) == COMMUN.tERR_STAT_ARRET_N_CD) || (sCONTROLEARRET.CONTROLEARRET.GetRefArrStat(InfoRHS, InfoTRA) == COMMUN.tERR_STAT_ARRET_C_CD)
                                      select new CONTROLECOMP.RefInfosCtrlCdArr
                                      {
                                          // One row is produced per matching RHS and trailer pair,
                                          // so an RHS whose stay number appears several times in
                                          // the trailer is repeated.
                                          sNumSeqRHS = InfoRHS.NumeroSequentiel,
                                          sModaMent = InfoRHS.ModaMent,
                                          sDureExcep = InfoRHS.DureExcep,
                                          iRef = sCONTROLEARRET.CONTROLEARRET.GetRefArrStat(InfoRHS, InfoTRA)
                                      };
            _REF_INFOS_CTRL_CDARR = v_RefInfosCtrlCdArr.ToArray();
        }

        /// <summary>
        /// Constitution des infos d'erreurs à partir des enregistrements du fichier LegFile
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstituerErreursLegFile()
        {
            var v_ListEnr = System.IO.File.ReadAllLines(LegFile, Encoding.Default);
            var v_Sequences = from Enregistrements in v_ListEnr
                              select new
                              {
                                  // Each line must be at least 300 characters, otherwise Substring
                                  // throws ArgumentOutOfRangeException; characters 3 to 17 hold
                                  // the stay number, compared as an integer so leading zeros do
                                  // not matter.
                                  ID = Enregistrements.Substring(0, 300),
                                  LOF = (from Sequences in _TRA
                                         where Convert.ToInt32(Sequences.SejNum) == Convert.ToInt32(Enregistrements.Substring(3, 15))
                                         select Sequences.LDAP).ToArray()
                              };
            foreach (var v_Sequence in v_Sequences)
            {
                // Characters 18 to 24 of the line hold the RHA sequence number, kept as text for
                // the error record and converted to an integer only for the trailer lookup.
                var sNumSeqRHALocal = v_Sequence.ID.Substring(18, 7);
                // Characters 26 to 28 hold the RHS sequence number, parsed as an integer, so a
                // blank or non-numeric field throws.
                var iNumSeqRHSlocal = Convert.ToInt32(v_Sequence.ID.Substring(26, 3));
                // This query is deferred and runs again for each error code of the line, so the
                // trailer is scanned once per code.
                var v_NumSej = from Sejour in _TRA
                               where Convert.ToInt32(Sejour.NumeroSequentiel) == Convert.ToInt32(sNumSeqRHALocal)
                               select new { sNumSej = Sejour.SejNum };
                // One error entry is added per LDAP value of every trailer row matching the line's
                // stay number, so duplicate stay numbers in the trailer duplicate the errors.
                foreach (var v_InfosErr in v_Sequence.LOF)
                {
                    // First() throws InvalidOperationException when no trailer row has this
                    // sequence number; a line whose LOF is empty adds nothing and never reaches
                    // the lookup.
                    _INFOS_ERR.Add(new ErreurSSR { iNumSeqRHS = iNumSeqRHSlocal, sNumSej = v_NumSej.First().sNumSej, sNumSeqRHA = sNumSeqRHALocal, sCode_Err = v_InfosErr.Trim() });
                }
            }
        }


        /// <summary>
        /// Constitution des infos d'erreurs d'erreur de réferentiel d’âge gynécologique inexistant et d'âge de début d'activité psy inférieur au minimum
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstituerErreursAgeGynecoEtPsy()
        {
            try
            {
                // The join is on the gynecological age and the psy activity start age together, so
                // a stay row is only checked when a reference row has the same pair.
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                  (Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < Convert.ToInt32(AGE_Min_Psy)))
                                  ||
                                  (Sejours.sAgeGyneco != null && Enregistrements.sIntRef != null)
                                  select new ErreurSSR
                                  {
                                      iNumSeqRHS = Sejours.NumeroSequentiel,
                                      sNumSej = Sejours.sSejNum,
                                      sCode_Err = ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < Convert.ToInt32(AGE_Min_Psy))) && (Sejours.sAgeGyneco != null && Enregistrements.sIntRef != null)) ? Err.CSSR552_1 + Err.CSSR551_1 : ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < Convert.ToInt32(AGE_Min_Psy)))) ? Err.CSSR552_1 : Err.CSSR551_1

                                  };
                // AddRange enumerates the query here, so conversion errors surface at this call
                // and fall into the catch.
                _INFOS_ERR.AddRange(v_Sequences);
            }
            catch (Exception Except)
            {
                // The new exception keeps the original message text but passes the original's
                // InnerException rather than the original itself, so the original stack trace is
                // lost.
                throw new Exception(COMMUN.sInvalidOperationException + Environment.NewLine + Except.Message, Except.InnerException);
            }
        }
        /// <summary>
        /// Flags with code CSSR583_1 the stays whose psy activity start age is below AGE_Max_Psy;
        /// the second null test repeats the first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstituerErreursAgeMaxPsy()
        {
            try
            {
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                   ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < Convert.ToInt32(AGE_Max_Psy))))
                                  &&
                                  (Sejours.sAgeDebutActivitePsy != null)
                                  select new ErreurSSR
                                  {
                                      iNumSeqRHS = Sejours.NumeroSequentiel,
                                      sNumSej = Sejours.sSejNum,
                                      sCode_Err = Err.CSSR583_1
                                  };
                _INFOS_ERR.AddRange(v_Sequences);
            }
            catch (Exception Except)
            {
                throw new Exception(COMMUN.sInvalidOperationException + Environment.NewLine + Except.Message, Except.InnerException);
            }
        }
        /// <summary>
        /// Flags with code CSSR551_1 the stays with a gynecological age whose matching reference
        /// row has a non-null sIntRef.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstituerErreursAgeGyneco()
        {
            try
            {
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                  ((Sejours.sAgeGyneco != null && Enregistrements.sIntRef != null))
                                  &&
                                  (Sejours.sAgeGyneco != null)
                                  select new ErreurSSR
                                  {
                                      iNumSeqRHS = Sejours.NumeroSequentiel,
                                      sNumSej = Sejours.sSejNum,
                                      sCode_Err = Err.CSSR551_1
                                  };
                _INFOS_ERR.AddRange(v_Sequences);
            }
            catch (Exception Except)
            {
                throw new Exception(COMMUN.sInvalidOperationException + Environment.NewLine + Except.Message, Except.InnerException);
            }
        }
        /// <summary>
        /// Flags with code CSSR552_1 the stays whose psy activity start age is below AGE_Min_Psy;
        /// running this together with ConstituerErreursAgeGynecoEtPsy adds the same code twice for
        /// a stay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstituerErreursAgeMinPsy()
        {
            try
            {
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                  ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < Convert.ToInt32(AGE_Min_Psy))))
                                  &&
                                  (Sejours.sAgeDebutActivitePsy != null)
                                  select new ErreurSSR
                                  {
                                      iNumSeqRHS = Sejours.NumeroSequentiel,
                                      sNumSej = Sejours.sSejNum,
                                      sCode_Err = Err.CSSR552_1
                                  };
                _INFOS_ERR.AddRange(v_Sequences);
            }
            catch (Exception Except)
            {
                throw new Exception(COMMUN.sInvalidOperationException + Environment.NewLine + Except.Message, Except.InnerException);
            }
        }
    }
}// Fin de => Class CtrlCompSSR

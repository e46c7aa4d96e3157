/*
 * Builds joined reference arrays and the error list for the SSR complementary checks.
 * CreerRefInfosCohInter and CreerRefInfosCtrlCdArr inner-join trailer lines with ANO numbers, stay
 * references and RHS records, then store the rows as arrays. Each Constituer method appends
 * ErreurSSR entries to the shared _INFOS_ERR list. ConstituerErreursLegFile reads codes from the
 * LegFile text file and looks up each line's stay in _TRA, so _TRA must be filled first. The four
 * age methods join _REF_INFOS_STAB to _REF_INFOS_SEJ on the two age values, so calling the
 * combined method and a separate one adds the same finding twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QUATEVIA.API.PP.SSR;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using ErreurSSR = CtrlCompSSR.COMMUN.ErreurSSR;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        /// <summary>
        /// Bornes d'âge de début d'activité psy
        /// </summary>
        private const int AGE_Min_Psy = 16;
        /// <summary>
        /// Used only by ConstituerErreursAgeMaxPsy: a start age of 17 is below this bound but not
        /// below AGE_Min_Psy, so it yields only CSSR583_1, while 15 is below both bounds.
        /// </summary>
        private const int AGE_Max_Psy = 18;

        /// <summary>
        /// Codes d'erreur des contrôles d'âge
        /// </summary>
        private static class Err
        {
            /// <summary>
            /// Emitted for a stay whose gyneco age matches a stability row with a non-null sIntRef.
            /// </summary>
            public const string CSSR551_1 = "CSSR551_1";
            /// <summary>
            /// Emitted for a psy start age below AGE_Min_Psy.
            /// </summary>
            public const string CSSR552_1 = "CSSR552_1";
            /// <summary>
            /// Emitted for a psy start age below AGE_Max_Psy.
            /// </summary>
            public const string CSSR583_1 = "CSSR583_1";
        }

        /// <summary>
        /// Messages communs
        /// </summary>
        private static class COMMUN
        {
            /// <summary>
            /// Prefixed to the caught exception's message when the age methods rethrow.
            /// </summary>
            public const string sInvalidOperationException = "Opération invalide pendant la constitution des erreurs d'âge.";
        }

        /// <summary>
        /// Création des références d'informations de cohérence inter (jointure Trailer / ANO et référentiel de stabilité)
        /// </summary>
        private void CreerRefInfosCohInter()
        {
            var v_TRA = _TRA;
            var v_ANO = _ANO;
            // Inner joins drop a trailer line that has no ANO row or no stay reference. A key
            // matched by several rows produces one output row per matching pair. The ANO key is
            // compared as a string here, so "0012" and "12" do not match.
            var v_RefInfosCohInter = from InfoTRA in v_TRA
                                     join InfoANO in v_ANO
                                     on InfoTRA.sNumSeqRHA equals InfoANO.sNumRHA
                                     join RefInfosStab in _REF_INFOS_SEJ
                                     on InfoTRA.sNumSej equals RefInfosStab.sNumSej
                                     select new CONTROLECOMP.RefInfosCohInter
                                     {
                                         // One row per trailer line: the patient's anonymous
                                         // number comes from ANO, the stay's type and dates from
                                         // the stay reference.
                                         sNumSeqRHA = InfoTRA.sNumSeqRHA,
                                         iNumSeqRHS = InfoTRA.iNumSeqRHS,
                                         sNumSej = InfoTRA.sNumSej,
                                         sNumANO = InfoANO.sNumANO,
                                         sTypHosp = RefInfosStab.sTypeHosp,
                                         dDate_Ent_Sej = RefInfosStab.dDate_Ent_Sej,
                                         dDate_Sor_Sej = RefInfosStab.dDate_Sor_Sej
                                     };
            // ToArray runs the query once, so later reads of the field see a fixed snapshot rather
            // than re-running the joins.
            _REF_INFOS_COH_INTER = v_RefInfosCohInter.ToArray();
        }

        /// <summary>
        /// Création des des la jointure entre le RHS au Trailer
        /// </summary>
        private void CreerRefInfosCtrlCdArr()
        {
            var v_RHS = _RHS;
            var v_TRA = _TRA;
            // A trailer line matches an RHS when its iNumLigne equals the RHS Ligne value. An RHS
            // with no trailer line at that number is left out.
            var v_RefInfosCtrlCdArr = from InfoRHS in v_RHS
                                      join InfoTRA in v_TRA
                                      on InfoRHS.Ligne equals InfoTRA.iNumLigne
                                      select new CONTROLECOMP.RefInfosCtrlCdArr
                                      {
                                          // One row per RHS, joined to its trailer line by the
                                          // RHS line number, with the RHS's CdARR acts.
                                          sNumSeqRHA = InfoTRA.sNumSeqRHA,
                                          iNumSeqRHS = InfoTRA.iNumSeqRHS,
                                          sNumSej = InfoTRA.sNumSej,
                                          sTypeHosp = InfoRHS.sTypeHospit,
                                          OlstCdArr = InfoRHS.lCdArr
                                      };
            // The CdARR list is assigned by reference from each RHS into the stored rows.
            _REF_INFOS_CTRL_CDARR = v_RefInfosCtrlCdArr.ToArray();
        }

        /// <summary>
        /// Constitution des infos d'erreurs à partir des enregistrements du fichier LegFile
        /// </summary>
        private void ConstituerErreursLegFile()
        {
            // The whole file is read into memory at once, decoded with the platform's
            // Encoding.Default.
            var v_ListEnr = System.IO.File.ReadAllLines(LegFile, Encoding.Default);
            var v_Sequences = from Enregistrements in v_ListEnr
                              select new
                              {
                                  // Each line must be at least 300 characters, otherwise Substring
                                  // throws ArgumentOutOfRangeException; characters 29 to 299 hold
                                  // the line's codes, separated by spaces.
                                  ID = Enregistrements.Substring(0, 300),
                                  LOF = Enregistrements.Substring(29, 271).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                              };
            // Each line's codes are read from the fixed positions below, and the error rows are
            // keyed to its stay.
            foreach (var v_Sequence in v_Sequences)
            {
                // Characters 18 to 24 of the line hold the RHA sequence number, kept as text in
                // the error entry.
                var sNumSeqRHALocal = v_Sequence.ID.Substring(18, 7);
                // Characters 26 to 28 are parsed as the RHS number, so "007" becomes 7. Non-digit
                // text throws FormatException, which this method does not catch.
                var iNumSeqRHSlocal = Convert.ToInt32(v_Sequence.ID.Substring(26, 3));
                // The match is numeric, so "0000012" in the file finds a trailer line whose
                // sNumSeqRHA is "12". The query is deferred and is evaluated again on each First
                // call in the loop below.
                var v_NumSej = from Sejour in _TRA
                               where Convert.ToInt32(Sejour.sNumSeqRHA) == Convert.ToInt32(sNumSeqRHALocal)
                               select new { sNumSej = Sejour.sNumSej };
                // One error entry is added per code of the line.
                foreach (var v_InfosErr in v_Sequence.LOF)
                {
                    // First throws InvalidOperationException when no trailer line has that RHA
                    // number. When several lines match, the stay of the first one is used. Codes
                    // are trimmed before being stored.
                    _INFOS_ERR.Add(new ErreurSSR { iNumSeqRHS = iNumSeqRHSlocal, sNumSej = v_NumSej.First().sNumSej, sNumSeqRHA = sNumSeqRHALocal, sCode_Err = v_InfosErr.Trim() });
                }
            }
        }


        /// <summary>
        /// Constitution des infos d'erreurs d'erreur de réferentiel d’âge gynécologique inexistant et d'âge de début d'activité psy inférieur au minimum
        /// </summary>
        private void ConstituerErreursAgeGynecoEtPsy()
        {
            // The query is deferred and runs only inside AddRange, which is why AddRange sits
            // inside this try. A FormatException from a non-numeric age is caught and rethrown
            // below.
            try
            {
                // The join key joins both ages with "|", and a null age concatenates as empty
                // text. A stay with gyneco age null and psy age "15" therefore has the key "|15"
                // and matches only a stability row with that same pair. The where clause then
                // keeps stays whose psy age is below 16, or whose gyneco age is set and whose
                // matched row has an sIntRef.
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                  (Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < AGE_Min_Psy))
                                  ||
                                  (Sejours.sAgeGyneco != null && Enregistrements.sIntRef != null)
                                  select new ErreurSSR
                                  {
                                      // The code is chosen per stay. Psy age 15 together with a
                                      // gyneco match gives the two codes concatenated into a
                                      // single string, "CSSR552_1" followed by "CSSR551_1". Psy
                                      // age 15 alone gives CSSR552_1, and any other kept row gives
                                      // CSSR551_1. sNumSeqRHA is not assigned here, unlike in
                                      // ConstituerErreursLegFile.
                                      iNumSeqRHS = Sejours.iNumSeqRHS,
                                      sNumSej = Sejours.sNumSej,
                                      sCode_Err = ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < AGE_Min_Psy)) && (Sejours.sAgeGyneco != null && Enregistrements.sIntRef != null)) ? Err.CSSR552_1 + Err.CSSR551_1 : ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < AGE_Min_Psy))) ? Err.CSSR552_1 : Err.CSSR551_1

                                  };
                // Appends to the shared list, so errors from earlier calls are kept.
                _INFOS_ERR.AddRange(v_Sequences);
            }
            catch (Exception Except)
            {
                // The new exception carries the caught exception's message, but its inner
                // exception is the caught exception's InnerException.
                throw new Exception(COMMUN.sInvalidOperationException + Environment.NewLine + Except.Message, Except.InnerException);
            }
        }
        /// <summary>
        /// Adds CSSR583_1 for each stay whose psy start age matches a stability row and is below
        /// 18.
        /// </summary>
        private void ConstituerErreursAgeMaxPsy()
        {
            try
            {
                // Same join as above. The second null test repeats the first, so only the age test
                // filters.
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                   ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < AGE_Max_Psy)))
                                  &&
                                  (Sejours.sAgeDebutActivitePsy != null)
                                  select new ErreurSSR
                                  {
                                      iNumSeqRHS = Sejours.iNumSeqRHS,
                                      sNumSej = Sejours.sNumSej,
                                      sCode_Err = Err.CSSR583_1
                                  };
                // A stay with psy age 15 gets an entry here and another from
                // ConstituerErreursAgeMinPsy.
                _INFOS_ERR.AddRange(v_Sequences);
            }
            catch (Exception Except)
            {
                throw new Exception(COMMUN.sInvalidOperationException + Environment.NewLine + Except.Message, Except.InnerException);
            }
        }
        /// <summary>
        /// Adds CSSR551_1 for each stay whose gyneco age is set and whose matched stability row has
        /// a non-null sIntRef.
        /// </summary>
        private void ConstituerErreursAgeGyneco()
        {
            try
            {
                // A null gyneco age still joins through its empty part of the key, but the where
                // clause then drops that row.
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
                                      iNumSeqRHS = Sejours.iNumSeqRHS,
                                      sNumSej = Sejours.sNumSej,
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
        /// Adds CSSR552_1 for each stay whose psy start age matches a stability row and is below
        /// 16, the single-code form of the first branch of ConstituerErreursAgeGynecoEtPsy.
        /// </summary>
        private void ConstituerErreursAgeMinPsy()
        {
            try
            {
                // Convert.ToInt32 runs only after the null check, so a null age is skipped rather
                // than read as 0.
                var v_Sequences = from Enregistrements in _REF_INFOS_STAB
                                  join Sejours in _REF_INFOS_SEJ
                                  on
                                  Enregistrements.sAgeGyneco + "|" + Enregistrements.sAgeDebutActivitePsy
                                  equals
                                  Sejours.sAgeGyneco + "|" + Sejours.sAgeDebutActivitePsy
                                  where
                                  ((Sejours.sAgeDebutActivitePsy != null && (Convert.ToInt32(Sejours.sAgeDebutActivitePsy) < AGE_Min_Psy)))
                                  &&
                                  (Sejours.sAgeDebutActivitePsy != null)
                                  select new ErreurSSR
                                  {
                                      iNumSeqRHS = Sejours.iNumSeqRHS,
                                      sNumSej = Sejours.sNumSej,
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

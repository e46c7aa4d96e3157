/*
 * Two coherence checks compare each patient's stays and raise SSR alerts. Both first truncate the
 * stay dates in _REF_INFOS_COH_INTER to whole days, keep only stay numbers that occur once, and
 * compare each such stay with the same patient's other stays. Stay numbers that clash go into an
 * ArrayList. The rows of _REF_INFOS_COH_INTER are then joined to _TRA on sNumSej, and each joined
 * row whose stay was collected adds one ErreurSSR to _ALERTES. Any exception is rethrown with the
 * control code in its message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using QUATEVIA.API.PP.COMMUN;
using CtrlCompSSR.COMMUN;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        #region Incompatibilité de dates (2605, 2606)
        /// <summary>
        /// Flags pairs of stays of the same patient (same sNumANO) where one stay's entry date
        /// falls inside the other's entry-to-exit range.
        /// </summary>
        private void CtrlSSR_IncompatibiliteDate()
        {
            try
            {
                // on recupère les interruption et on cherche les date d'un séjour acceptable
                var psInterruption = from c in _REF_INFOS_COH_INTER
                                       select new RefInfosCohInter()
                                       {
                                           // The chained assignments also write the truncated
                                           // dates back into the source items. The query is lazy,
                                           // so this happens again on every enumeration.
                                           sNumSej = c.sNumSej,
                                           sNumANO = c.sNumANO,
                                           sTypHosp = c.sTypHosp,
                                           dDate_Ent_Sej = c.dDate_Ent_Sej = DateTime.ParseExact(c.dDate_Ent_Sej.ToString("dd/MM/yyyy"), "dd/MM/yyyy", null),
                                           dDate_Sor_Sej = c.dDate_Sor_Sej = DateTime.ParseExact(c.dDate_Sor_Sej.ToString("dd/MM/yyyy"), "dd/MM/yyyy", null),
                                       };
                // A stay number that appears more than once in the interruption data is dropped
                // from both sides of the comparison.
                var qSejetInter = from c in psInterruption group c by c.sNumSej into grp where grp.Count() == 1 select new { sNumSej = grp.Key };
                psInterruption = from c in psInterruption join d in qSejetInter on c.sNumSej equals d.sNumSej select c;

                // This is a materialized copy used as the pool of "other stays". The outer loop
                // re-enumerates the lazy query instead, so matches rely on stay numbers, not on
                // object identity.
                List<RefInfosCohInter> lstInterruption = new List<RefInfosCohInter>();
                foreach (var item in psInterruption)
                {
                    lstInterruption.Add(item);
                }

                ArrayList SejetInter = new ArrayList();

                foreach (var rhsRef in psInterruption.OrderBy(m => m.sNumANO).ThenBy(m => m.dDate_Ent_Sej))
                {
                    var psAutreSejetMemePatient = lstInterruption.Where(m => m.sNumANO == rhsRef.sNumANO);
                    // The loop variable is unused. The inner work runs once per matching row in
                    // _REF_INFOS_COH_SEJ, and repeated rows only add duplicate entries to
                    // SejetInter.
                    foreach (var itemSej in _REF_INFOS_COH_SEJ.Where(m => m.sNumSej == rhsRef.sNumSej))
                    {
                        foreach (var itemAutreSej in psAutreSejetMemePatient.OrderBy(m => m.dDate_Ent_Sej))
                        {
                            if (itemAutreSej.sNumSej != rhsRef.sNumSej)
                            {
                                // One stay type must be in DATE_DEB_COMP and the other in
                                // DATE_DEB_INCOMP, in either order.
                                if (QUATEVIA.API.PP.COMMUN.Utils.DATE_DEB_COMP.Contains(rhsRef.sTypHosp) && QUATEVIA.API.PP.COMMUN.Utils.DATE_DEB_INCOMP.Contains(itemAutreSej.sTypHosp)
                                         || QUATEVIA.API.PP.COMMUN.Utils.DATE_DEB_INCOMP.Contains(rhsRef.sTypHosp) && QUATEVIA.API.PP.COMMUN.Utils.DATE_DEB_COMP.Contains(itemAutreSej.sTypHosp))
                                {
                                    // Both bounds are inclusive. Example: rhsRef runs 01/03 to
                                    // 10/03, and the other stay enters on 05/03, so both stays are
                                    // collected. When the roles are swapped, 01/03 lies outside
                                    // 05/03 onwards, so one direction is enough to flag both.
                                    if (itemAutreSej.dDate_Ent_Sej >= rhsRef.dDate_Ent_Sej && itemAutreSej.dDate_Ent_Sej <= rhsRef.dDate_Sor_Sej)
                                    {
                                        SejetInter.Add(itemAutreSej.sNumSej);
                                        SejetInter.Add(rhsRef.sNumSej);

                                    }
                                }
                            }
                        }
                    }
                }
                // The join yields one row per interruption row and _TRA row sharing a stay. A stay
                // with several such rows gets several alerts, and iNumRHA is formatted as three
                // digits, e.g. 7 becomes "007".
                foreach (var itemHebdoInter in _REF_INFOS_COH_INTER.Join(_TRA, m => m.sNumSej, m => m.sNumSej, (m, p) => new { m.sNumSej, m.iNumSeqRHS, sNumSeqRHA = p.iNumRHA.ToString("000"), NumSeqRHARaw = p.sNumSeqRHA }))
                {
                    if (SejetInter.Contains(itemHebdoInter.sNumSej))
                    {
                        _ALERTES.Add(new ErreurSSR { iNumSeqRHS = itemHebdoInter.iNumSeqRHS, sNumSej = itemHebdoInter.sNumSej, sNumSeqRHA = itemHebdoInter.sNumSeqRHA, sCode_Err = "2606" });
                    }
                }


            }
            catch (Exception e)
            {
                throw new Exception("Erreur lors de l execution du contrôle 2605 : " + System.Environment.NewLine + e.Message, e.InnerException);
            }
        }
        #endregion

        #region Incompatibilité entre un jour de présence et une interruption
        /// <summary>
        /// Flags two stays of the same patient that have presence days on the same weekday within
        /// the same week number. The first stay's type must be in INTER_COMP and the other's in
        /// INTER_INCOMP. This order is required: the reversed pair only matches when the outer loop
        /// reaches the other stay.
        /// </summary>
        private void CtrlSSR_IncompatibiliteJourPresenceinterruption()
        {
            try
            {
                // on recupère les interruption et on cherche les date d'un séjour acceptable
                var psInterruption = from c in _REF_INFOS_COH_INTER
                                     select new RefInfosCohInter()
                                     {
                                         sNumSej = c.sNumSej,
                                         sNumANO = c.sNumANO,
                                         sTypHosp = c.sTypHosp,
                                         dDate_Ent_Sej = c.dDate_Ent_Sej = DateTime.ParseExact(c.dDate_Ent_Sej.ToString("dd/MM/yyyy"), "dd/MM/yyyy", null),
                                         dDate_Sor_Sej = c.dDate_Sor_Sej = DateTime.ParseExact(c.dDate_Sor_Sej.ToString("dd/MM/yyyy"), "dd/MM/yyyy", null),
                                     };
                var qSejetInter = from c in psInterruption group c by c.sNumSej into grp where grp.Count() == 1 select new { sNumSej = grp.Key };
                psInterruption = from c in psInterruption join d in qSejetInter on c.sNumSej equals d.sNumSej select c;

                List<RefInfosCohInter> lstInterruption = new List<RefInfosCohInter>();
                foreach (var item in psInterruption)
                {
                    lstInterruption.Add(item);
                }

                ArrayList SejetInter = new ArrayList();
                List<DayOfWeek> lJoursPres = new List<DayOfWeek>();

                foreach (var rhsRef in psInterruption.OrderBy(m => m.sNumANO).ThenBy(m => m.dDate_Ent_Sej))
                {
                    var psAutreSejetMemePatient = lstInterruption.Where(m => m.sNumANO == rhsRef.sNumANO);
                    foreach (var hebdo in _REF_INFOS_COH_SEJ.Where(m => m.sNumSej == rhsRef.sNumSej))
                    {
                        // lJoursPres is replaced with the presence days of the current weekly row
                        // of the reference stay.
                        lJoursPres = hebdo.lJoursPres;
                        foreach (var rhsCurr in psAutreSejetMemePatient.OrderBy(m => m.dDate_Ent_Sej))
                        {
                            if (rhsCurr.sNumSej != rhsRef.sNumSej && QUATEVIA.API.PP.COMMUN.Utils.INTER_COMP.Contains(rhsRef.sTypHosp) && QUATEVIA.API.PP.COMMUN.Utils.INTER_INCOMP.Contains(rhsCurr.sTypHosp))
                            {
                                foreach (var hebdoAutreSej in _REF_INFOS_COH_SEJ.Where(m => m.sNumSej == rhsCurr.sNumSej))
                                {
                                    // Only weekly rows with the same iNumSem are compared;
                                    // different weeks never clash.
                                    if (hebdoAutreSej.iNumSem == hebdo.iNumSem)
                                    {
                                        // bAjout makes sure each pair of weekly rows adds the two
                                        // stay numbers only once, however many days they share.
                                        // Example: Monday and Tuesday against Tuesday and Thursday
                                        // share only Tuesday, so there is one addition.
                                        bool bAjout = true;
                                        foreach (DayOfWeek jour in lJoursPres)
                                        {
                                            if (hebdoAutreSej.lJoursPres.Contains(jour))
                                            {
                                                if (bAjout)
                                                {
                                                    SejetInter.Add(hebdo.sNumSej);
                                                    SejetInter.Add(hebdoAutreSej.sNumSej);
                                                    bAjout = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // This is the same join and alert emission as the date control, but with code
                // 2610.
                foreach (var itemHebdoInter in _REF_INFOS_COH_INTER.Join(_TRA, m => m.sNumSej, m => m.sNumSej, (m, p) => new { m.sNumSej, m.iNumSeqRHS, sNumSeqRHA = p.iNumRHA.ToString("000"), NumSeqRHARaw = p.sNumSeqRHA }))
                {
                    if (SejetInter.Contains(itemHebdoInter.sNumSej))
                    {
                        _ALERTES.Add(new ErreurSSR { iNumSeqRHS = itemHebdoInter.iNumSeqRHS, sNumSej = itemHebdoInter.sNumSej, sNumSeqRHA = itemHebdoInter.sNumSeqRHA, sCode_Err = "2610" });
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Erreur lors de l execution du contrôle 2610 : " + Environment.NewLine + e.Message, e.InnerException);
            }
        }
        #endregion

    }
}

/*
 * Runs coherence checks on stay data and appends an ErreurSSR for each failure to the shared
 * _INFOS_ERR list, which this code only adds to. Two checks join the stay records in
 * _REF_INFOS_SEJ with the reference records in _REF_INFOS_STAB and report where a declared code
 * differs from the reference code for the same key. Three checks walk the week records in
 * _REF_INFOS_COH_SEJ sorted by stay number and week number. They look for gaps between weeks, days
 * claimed twice in one week, and unit entry or exit dates that do not fit the week; the entry and
 * exit checks are handed to two weekday helpers. Each method turns any failure into a new
 * Exception whose message starts with the method's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CtrlCompSSR.COMMUN;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using QUATEVIA.API.PP.SSR;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        /// <summary>
        /// Reports CS2087 for each pairing of a stay record and a reference record that share the
        /// same sDefGroupementTypo but carry a different sConstGroupementTypo. Stay records whose
        /// key matches no reference record produce nothing.
        /// </summary>
        private void CorrespondanceGRM()
        {
            // The query runs lazily and only executes at AddRange, so any exception thrown while
            // matching records is still raised inside this try.
            try
            {
                // Every matching pair is tested, not just the first match. Example: reference rows
                // (A, X) and (A, Z) and a stay row (A, X) give one CS2087 against (A, Z), because
                // X differs from Z, and none against (A, X). A stay row (B, Y) with no reference
                // key B gives nothing.
                var correspondances = from refStab in _REF_INFOS_STAB
                                      join refSej in _REF_INFOS_SEJ on (refStab.sDefGroupementTypo) equals (refSej.sDefGroupementTypo)
                                      where (refSej.sConstGroupementTypo != refStab.sConstGroupementTypo)
                                      select new ErreurSSR()
                                      {
                                          // Identifiers are taken from the stay record.
                                          // sChampCalcul1 holds the declared code, and
                                          // sChampCalcul2 and sValeurAttendu both hold the
                                          // reference code, so the expected value equals the
                                          // reference field.
                                          sNumSeqRHA = refSej.sNumSeqRHA,
                                          iNumSeqRHS = refSej.iNumSeqRHS,
                                          sCode_Err = "CS2087",
                                          sCom = "[CS2087] - Le diag GRM Declare : " + refSej.sDefGroupementTypo + " - " + refSej.sConstGroupementTypo + "  != diag GRM du referentiel : " + refStab.sDefGroupementTypo + " -" + refStab.sConstGroupementTypo + " Année " + Year,
                                          sChampCalcul1 = refSej.sConstGroupementTypo,
                                          sChampCalcul2 = refStab.sConstGroupementTypo,
                                          sValeurAttendu = refStab.sConstGroupementTypo,
                                          sNumSej = refSej.sNumSej
                                      };
                // AddRange enumerates the join once and appends the errors in join order. The
                // errors follow the stay records as they appear in _REF_INFOS_STAB, then the
                // matches within each.
                _INFOS_ERR.AddRange(correspondances);
            }
            catch (Exception ex)
            {
                // The new exception's message is the method name, a line break and the caught
                // message. Its inner exception is the caught exception's own InnerException, so
                // the caught object is carried only as message text.
                throw new Exception("Erreur pendant CorrespondanceGRM" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Reports CS2085 where a stay record and a reference record share the same sGMT but differ
        /// in sDefGMT. The join and compare roles are swapped compared with CorrespondanceGRM:
        /// there the definition field is the key and the constant field is compared.
        /// </summary>
        private void CorrespondanceGMT()
        {
            try
            {
                // As with the GRM join, each reference row with the same sGMT is compared on its
                // own. A stay row can therefore get several CS2085 errors when reference rows for
                // one sGMT disagree with each other.
                var correspondances = from refStab in _REF_INFOS_STAB
                                      join refSej in _REF_INFOS_SEJ on (refStab.sGMT) equals (refSej.sGMT)
                                      where (refSej.sDefGMT != refStab.sDefGMT)
                                      select new ErreurSSR()
                                      {
                                          // sChampCalcul1 is the declared sDefGMT. sChampCalcul2
                                          // and sValeurAttendu are the reference sDefGMT. The
                                          // message repeats both the sGMT and the sDefGMT from
                                          // each side.
                                          sNumSeqRHA = refSej.sNumSeqRHA,
                                          iNumSeqRHS = refSej.iNumSeqRHS,
                                          sCode_Err = "CS2085",
                                          sCom = "[CS2085] - Le diag GMT Declare : " + refSej.sGMT + " - " + refSej.sDefGMT + "  != diag GMT du referentiel : " + refStab.sGMT + " -" + refStab.sDefGMT + " Année " + Year,
                                          sChampCalcul1 = refSej.sDefGMT,
                                          sChampCalcul2 = refStab.sDefGMT,
                                          sValeurAttendu = refStab.sDefGMT,
                                          sNumSej = refSej.sNumSej
                                      };
                // The deferred join is enumerated here, inside the try, in the same way as in
                // CorrespondanceGRM.
                _INFOS_ERR.AddRange(correspondances);
            }
            catch (Exception ex)
            {
                // Same wrapping as in CorrespondanceGRM, with this method's name as prefix.
                throw new Exception("Erreur pendant CorrespondanceGMT" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Reports CS2049 on a week record when its week number is more than one above the previous
        /// week number of the same stay. It only looks at week records whose stay number exists
        /// among the stay records with a non-empty sNumSej.
        /// </summary>
        private void CoherenceSejSem()
        {
            try
            {
                // Stay records with a null or empty sNumSej are dropped. Week records with such a
                // number can then find no partner in the join below and are skipped by this check.
                var sejours = from refSej in _REF_INFOS_SEJ
                              where !string.IsNullOrEmpty(refSej.sNumSej)
                              select refSej;

                // The join yields a week record once per stay record with the same number. If two
                // stay records share a number, every week record appears twice. Each duplicate has
                // an equal week number, so it never meets the gap test.
                var cohSejours = from refCoh in _REF_INFOS_COH_SEJ
                                 join refSej in sejours on refCoh.sNumSej equals refSej.sNumSej
                                 select refCoh;

                // numSem holds the week number of the previous record within the current stay.
                // sNumSej holds that stay's number, and "-1" marks that no stay has been seen yet.
                var numSem = 0;
                var sNumSej = "-1";

                // Sorting by stay, then week, makes all of a stay's weeks adjacent and rising. The
                // loop depends on that, because it compares each record only with the one just
                // before it.
                var correspondance = from refCoh in cohSejours
                                     orderby refCoh.sNumSej, refCoh.iNumSem ascending
                                     select refCoh;

                // Single pass with carried state: each record is checked against the last record
                // seen and then becomes the new reference point.
                foreach (var refCoh in correspondance)
                {
                    // The first record of each stay only sets the starting week, so a stay that
                    // begins at any week number raises nothing.
                    if (sNumSej != refCoh.sNumSej)
                    {
                        sNumSej = refCoh.sNumSej;
                        numSem = refCoh.iNumSem;
                    }
                    else
                    {
                        // Example: weeks 1, 2, 4 for one stay. At week 4, 4 > 2 + 1, so CS2049 is
                        // added on the week 4 record. Weeks 1, 1, 2 raise nothing, because a
                        // repeated week is not greater than the previous week plus one.
                        if (refCoh.iNumSem > numSem + 1)
                        {
                            // Only the identifiers and the code are set. This error has no message
                            // or computed fields, unlike CS2087 and CS2085.
                            _INFOS_ERR.Add(new ErreurSSR()
                            {
                                sNumSeqRHA = refCoh.sNumSeqRHA,
                                iNumSeqRHS = refCoh.iNumSeqRHS,
                                sCode_Err = "CS2049",
                                sNumSej = refCoh.sNumSej,
                            });

                        }
                        // The previous week moves forward even after an error. Weeks 1, 3, 6
                        // therefore raise two CS2049 errors, one on week 3 and one on week 6,
                        // rather than measuring both from week 1.
                        numSem = refCoh.iNumSem;
                    }
                }
            }
            catch (Exception ex)
            {
                // Same wrapping as the other checks, prefixed with CoherenceSejJour.
                throw new Exception("Erreur pendant CoherenceSejSem" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Reports a pair of CS3783 errors when two week records of the same stay with the same
        /// week number, adjacent after sorting, share at least one presence day. One error is
        /// tagged with the earlier record's iNumSeqRHS and one with the later record's iNumSeqRHS.
        /// </summary>
        private void CoherenceSejJour()
        {
            try
            {
                // The previous record's week number, iNumSeqRHS and presence list are carried
                // across iterations, so each record is compared only with the one sorted just
                // before it.
                var iNumSem = 0;
                var sNumSej = "-1";
                var iNumSeqRHS_Old = 0;
                // This empty list is replaced at the first record, before it is ever read, so its
                // contents never take part in a comparison.
                var lPresenceJours = new List<DayOfWeek>();

                // Unlike CoherenceSejSem, every week record is checked here, including those with
                // an empty stay number. OrderBy is stable, so records with the same stay and week
                // keep their source order.
                var correspondance = from refCoh in _REF_INFOS_COH_SEJ
                                     orderby refCoh.sNumSej, refCoh.iNumSem ascending
                                     select refCoh;

                foreach (var refCoh in correspondance)
                {
                    // A new stay resets the carried state without comparing anything, so overlaps
                    // are only looked for within one stay.
                    if (sNumSej != refCoh.sNumSej)
                    {
                        sNumSej = refCoh.sNumSej;
                        iNumSem = refCoh.iNumSem;
                        // The carried value is the record's own list object, not a copy, so the
                        // comparison sees that list as it is when compared.
                        lPresenceJours = refCoh.lJoursPres;
                        iNumSeqRHS_Old = refCoh.iNumSeqRHS;
                    }
                    else
                    {
                        // Only records with the same week number are compared. Consecutive
                        // different weeks just move the state forward below.
                        if (refCoh.iNumSem == iNumSem)
                        {
                            // bControl limits each comparison to one pair of errors, however many
                            // days overlap. Example: previous {Mon, Tue, Wed} and current {Tue,
                            // Wed} share two days but give one pair.
                            var bControl = true;
                            // Each day of the earlier record is looked up in the later record's
                            // list, so any day in both lists counts.
                            foreach (var d in lPresenceJours)
                            {
                                if (refCoh.lJoursPres.Contains(d))
                                {
                                    if (bControl)
                                    {
                                        // This error gets the current record's sNumSeqRHA together
                                        // with the earlier record's iNumSeqRHS, so both records of
                                        // the clash are named.
                                        _INFOS_ERR.Add(new ErreurSSR()
                                        {
                                            sNumSeqRHA = refCoh.sNumSeqRHA,
                                            iNumSeqRHS = iNumSeqRHS_Old,
                                            sCode_Err = "CS3783",
                                            sNumSej = refCoh.sNumSej
                                        });
                                        // The second error of the pair refers to the current
                                        // record.
                                        _INFOS_ERR.Add(new ErreurSSR()
                                        {
                                            sNumSeqRHA = refCoh.sNumSeqRHA,
                                            iNumSeqRHS = refCoh.iNumSeqRHS,
                                            sCode_Err = "CS3783",
                                            sNumSej = refCoh.sNumSej
                                        });
                                        // Once cleared, later shared days in this comparison are
                                        // skipped. The flag is recreated as true for the next
                                        // same-week comparison.
                                        bControl = false;
                                    }
                                }
                            }
                        }
                        // State moves to the current record whether or not it clashed. With three
                        // records A, B, C of one week, A is compared with B and B with C, but A is
                        // never compared with C.
                        iNumSem = refCoh.iNumSem;
                        iNumSeqRHS_Old = refCoh.iNumSeqRHS;
                        lPresenceJours = refCoh.lJoursPres;
                    }
                }
            }
            catch (Exception ex)
            {
                // Same wrapping as the other checks, prefixed with CoherenceSejJour.
                throw new Exception("Erreur pendant CoherenceSejJour" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Checks each week record against the entry and exit dates of its unit. A result of 0 from
        /// CompareSemaines runs the presence-day check for that date. A result of -1 for entry adds
        /// CS2088, and a result of 1 for exit adds CS2089. Any other result adds nothing. The entry
        /// and exit checks are independent, so one record can raise errors from both.
        /// </summary>
        private void CoherenceJourUM()
        {
            // Each record is handled on its own, with no state carried between iterations. The
            // sort below only affects the order in which the errors are appended.
            try
            {
                // Sorting by stay and week groups the appended errors by stay. The checks
                // themselves do not depend on this order.
                var correspondance = from refCoh in _REF_INFOS_COH_SEJ
                                     orderby refCoh.sNumSej, refCoh.iNumSem ascending
                                     select refCoh;

                foreach (var refCoh in correspondance)
                {
                    // In a numeric custom format the "/" is copied as a literal, so day and month
                    // are written without zero padding and the year with at least four digits.
                    // Example: day 7 and month 11 give "7/11/" followed by the four-digit year.
                    var dtEntUM = refCoh.dDate_Ent_UM.Day.ToString("0/") + refCoh.dDate_Ent_UM.Month.ToString("0/") + refCoh.dDate_Ent_UM.Year.ToString("0000");
                    // CompareSemaines gets the formatted entry date, the record's week number and
                    // its sAnnee. Its result selects the branch below.
                    var iCompSemDtEntUM = CompareSemaines(dtEntUM, refCoh.iNumSem, refCoh.sAnnee);

                    // The exit date is formatted the same way, and both comparisons are made
                    // before either result is used.
                    var dateSortieUm = refCoh.dDate_Sor_UM.Day.ToString("0/") + refCoh.dDate_Sor_UM.Month.ToString("0/") + refCoh.dDate_Sor_UM.Year.ToString("0000");
                    var iCompSemDtSortUM = CompareSemaines(dateSortieUm, refCoh.iNumSem, refCoh.sAnnee);

                    // When the entry date falls in the record's week, the weekday of entry decides
                    // which earlier days count as present before entry.
                    if (iCompSemDtEntUM == 0)
                    {
                        var jourDtEntUM = refCoh.dDate_Ent_UM.DayOfWeek;
                        // The assignment stores the list returned by the helper. That list is the
                        // record's own lJoursPres object, so the effect of this step is the CS2099
                        // errors the helper may add.
                        refCoh.lJoursPres = AddJourPourDateEnt(jourDtEntUM, refCoh);
                    }
                    else if (iCompSemDtEntUM == -1)
                    {
                        _INFOS_ERR.Add(new ErreurSSR()
                        {
                            sNumSeqRHA = refCoh.sNumSeqRHA,
                            iNumSeqRHS = refCoh.iNumSeqRHS,
                            sCode_Err = "CS2088",
                            sNumSej = refCoh.sNumSej
                        });
                    }

                    // Handled separately from entry, so a record whose entry and exit both fall in
                    // its week runs both weekday checks.
                    if (iCompSemDtSortUM == 0)
                    {
                        var jourDtSortUm = refCoh.dDate_Sor_UM.DayOfWeek;
                        // As on entry, the helper returns the record's own list, and its possible
                        // CS2104 error is the result of this step.
                        refCoh.lJoursPres = AddJourPourDateSor(jourDtSortUm, refCoh);
                    }
                    else if (iCompSemDtSortUM == 1)
                    {
                        _INFOS_ERR.Add(new ErreurSSR()
                        {
                            sNumSeqRHA = refCoh.sNumSeqRHA,
                            iNumSeqRHS = refCoh.iNumSeqRHS,
                            sCode_Err = "CS2089",
                            sNumSej = refCoh.sNumSej
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Same wrapping as the other checks, prefixed with CoherenceJourUM.
                throw new Exception("Erreur pendant CoherenceJourUM" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Adds at most one CS2099 when the record's presence list holds a day earlier in the week
        /// than the entry weekday, counting Monday as the first day and Sunday as the last. Monday
        /// has no case, so an entry on Monday never raises CS2099. It returns the record's own
        /// lJoursPres list unchanged.
        /// </summary>
        private List<DayOfWeek> AddJourPourDateEnt(DayOfWeek dtEntUM, RefInfosCohSej refCoh)
        {
            try
            {
                // bControl allows only one CS2099 per call. After the first earlier day is found,
                // the remaining checks in the case do nothing.
                var bControl = true;
                // lJourPresent refers to the same list object as refCoh.lJoursPres, and this
                // method neither adds nor removes days from it.
                var lJourPresent = refCoh.lJoursPres;

                // Each case checks the days before the entry day, from the nearest back to Monday.
                // The first hit reports and the rest are skipped by bControl.
                switch (dtEntUM)
                {
                    // Entry on Tuesday: only Monday is earlier. Example: presence {Mon, Tue} gives
                    // one CS2099.
                    case DayOfWeek.Tuesday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Monday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        break;

                    // Entry on Wednesday: Tuesday, then Monday. Presence {Mon, Tue, Wed} matches
                    // Tuesday first and gives a single CS2099.
                    case DayOfWeek.Wednesday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Tuesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Monday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        break;

                    // Entry on Thursday: Wednesday, Tuesday, Monday. Example: presence {Tue, Fri}
                    // misses Wednesday, matches Tuesday and adds CS2099. The Monday check is then
                    // blocked.
                    case DayOfWeek.Thursday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Wednesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Tuesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Monday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        break;

                    // Entry on Friday: each of Thursday down to Monday counts as earlier.
                    case DayOfWeek.Friday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Thursday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Wednesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Tuesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Monday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        break;

                    // Entry on Saturday: any of Friday down to Monday counts as earlier.
                    case DayOfWeek.Saturday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Friday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Thursday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Wednesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Tuesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Monday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        break;

                    // Entry on Sunday: Sunday is the last day here, so any other day, from
                    // Saturday down to Monday, in the presence list gives CS2099.
                    case DayOfWeek.Sunday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Saturday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Friday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Thursday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Wednesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Tuesday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Monday))
                        {
                            if (bControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2099",
                                    sNumSej = refCoh.sNumSej
                                });
                                bControl = false;
                            }
                        }
                        break;
                }
                // The same list passed in through refCoh is returned, so the caller's assignment
                // keeps lJoursPres unchanged.
                return lJourPresent;
            }
            catch (Exception ex)
            {
                // Same wrapping as the checks, prefixed with AddJourPourDateEnt.
                throw new Exception("Erreur pendant AddJourPourDateEnt" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Adds at most one CS2104 when the presence list holds a day later in the week than the
        /// exit weekday, with Sunday as the last day. Sunday has no case, so an exit on Sunday
        /// never raises CS2104. Like AddJourPourDateEnt, it returns the record's own list
        /// unchanged.
        /// </summary>
        private List<DayOfWeek> AddJourPourDateSor(DayOfWeek jourDtSortUm, RefInfosCohSej refCoh)
        {
            try
            {
                // boolControl plays the same role as bControl on entry: one CS2104 per call at
                // most.
                var boolControl = true;
                // The returned list is the record's own lJoursPres object, not a new list.
                var lJourPresent = refCoh.lJoursPres;

                // Each case checks the days after the exit day, from the nearest up to Sunday. The
                // first hit reports and the others are skipped.
                switch (jourDtSortUm)
                {
                    // Exit on Monday: any of Tuesday to Sunday in the presence list counts as a
                    // day after exit.
                    case DayOfWeek.Monday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Tuesday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Wednesday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Thursday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Friday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Saturday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Sunday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        break;

                    // Exit on Tuesday: Wednesday to Sunday count as later.
                    case DayOfWeek.Tuesday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Wednesday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Thursday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Friday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Saturday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Sunday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        break;

                    // Exit on Wednesday: Thursday to Sunday. Example: presence {Mon, Sat} misses
                    // Thursday and Friday, matches Saturday and adds one CS2104.
                    case DayOfWeek.Wednesday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Thursday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Friday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Saturday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Sunday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        break;

                    // Exit on Thursday: Friday, Saturday and Sunday count as later.
                    case DayOfWeek.Thursday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Friday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Saturday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Sunday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        break;

                    // Exit on Friday: only the weekend days count as later.
                    case DayOfWeek.Friday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Saturday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Sunday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        break;

                    // Exit on Saturday: only Sunday is later. Example: presence {Sat, Sun} gives
                    // one CS2104.
                    case DayOfWeek.Saturday:
                        if (refCoh.lJoursPres.Contains(DayOfWeek.Sunday))
                        {
                            if (boolControl)
                            {
                                _INFOS_ERR.Add(new ErreurSSR()
                                {
                                    sNumSeqRHA = refCoh.sNumSeqRHA,
                                    iNumSeqRHS = refCoh.iNumSeqRHS,
                                    sCode_Err = "CS2104",
                                    sNumSej = refCoh.sNumSej
                                });
                                boolControl = false;
                            }
                        }
                        break;
                }
                // The caller gets back the record's own list, so its assignment leaves lJoursPres
                // as it was.
                return lJourPresent;
            }
            catch (Exception ex)
            {
                // Same wrapping as the checks, prefixed with AddJourPourDateSor.
                throw new Exception("Erreur pendant AddJourPourDateSor" + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }
    }
}

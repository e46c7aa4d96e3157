/*
 * Runs checks over the per-week rows of _REF_INFOS_COH_SEJ and records each finding as an
 * ErreurSSR, either in _ALERTES or in _INFOS_ERR. The stability check walks the rows of stays with
 * more than one RHS in stay, year and week order. It uses gestionDateES to keep only the days of
 * each week that fall inside the unit stay, and feeds those days to Conditionner, which counts
 * consecutive days missing from lJoursPres. The count is carried from one week's Saturday and
 * Sunday into the next week's Monday and Tuesday, so a run across two weeks flags both. The other
 * methods filter rows on seven listed days, on stays having a week -1 row, and on exclusion lists
 * matched through _TRA.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using CtrlCompSSR.COMMUN;

namespace QUATEVIA.API.PP.SSR
{
	public partial class CtrlCompSSR
	{
		void VerifierStabiliteSejour()
		{
			try
			{
				//récuperation des multiRHS pour verifier la stabilité des sejours (blocs)  
				var infosSej = from m2 in _REF_INFOS_COH_SEJ
							   join m in _REF_INFOS_SEJ.Where(m => m.iNbRHS > 1)
							   on m2.sNumSeqRHA equals m.sNumSeqRHA
							   select m2;
				// restartObj holds the previous week's error object, so that an absence run
				// reaching into Monday or Tuesday can flag that week as well.
				ErreurSSR restartObj = null;
				ErreurSSR prevObj = null;
				List<bool> lstBoolCurr = null;
				List<bool> lstBoolPrev = null;

				RefInfosCohSej prevItem = new RefInfosCohSej { sNumSej = MiscMethods.FormatSejNum(1550), iNumSem = -1 };

				// This ordering keeps each stay's weeks adjacent and in sequence, which the
				// carry-over test below relies on.
				foreach (var item in infosSej.OrderBy(m => m.sNumSej).ThenBy(m => m.sAnnee).ThenBy(m => m.iNumSem))
				{

					// The counter restarts for every week, so a run can reach back no further than
					// the previous week's Saturday.
					int alertIter = 0;
					ErreurSSR curObj = new ErreurSSR { sNumSeqRHA = item.sNumSeqRHA, iNumSeqRHS = item.iNumSeqRHS, sCode_Err = MiscMethods.FormatSejNum(1568), sNumSej = item.sNumSej };

					// Index 0 is Monday through 6 for Sunday. A false day lies outside the unit
					// stay and is skipped, so it neither counts nor breaks a run.
					lstBoolCurr = gestionDateES(item);

					// The carried-over days only count when the same stay continues into the very
					// next week, week 1 after the last week of the year included; a change of stay
					// or a skipped week resets them.
					if (item.sNumSej != prevItem.sNumSej)
						lstBoolPrev = null;
					else if (item.sAnnee == prevItem.sAnnee ? item.iNumSem != prevItem.iNumSem + 1
						: item.iNumSem != 1 || prevItem.iNumSem != System.Globalization.ISOWeek.GetWeeksInYear(int.Parse(prevItem.sAnnee)))
						lstBoolPrev = null;

					if (lstBoolPrev != null)
					{
						// The previous weekend is replayed first, with restartObj as the error to
						// record, so a run found here is charged to the previous week.
						if (lstBoolPrev[5])
							alertIter = Conditionner(DayOfWeek.Saturday, prevItem, alertIter, restartObj, null);
						if (lstBoolPrev[6])
							alertIter = Conditionner(DayOfWeek.Sunday, prevItem, alertIter, restartObj, null);
					}

					// Example: Sunday, Monday and Tuesday absent give counts 1 and 2, and the
					// Tuesday call then sees 2 and records both curObj and restartObj.
					if (lstBoolCurr[0])
						alertIter = Conditionner(DayOfWeek.Monday, item, alertIter, curObj, restartObj);
					if (lstBoolCurr[1])
						alertIter = Conditionner(DayOfWeek.Tuesday, item, alertIter, curObj, restartObj);
					if (lstBoolCurr[2])
						alertIter = Conditionner(DayOfWeek.Wednesday, item, alertIter, curObj, null);
					// From Thursday on, a week whose error is already recorded is not checked
					// further.
					if (lstBoolCurr[3] && !_ALERTES.Contains(curObj))
						alertIter = Conditionner(DayOfWeek.Thursday, item, alertIter, curObj, null);
					if (lstBoolCurr[4] && !_ALERTES.Contains(curObj))
						alertIter = Conditionner(DayOfWeek.Friday, item, alertIter, curObj, null);
					if (lstBoolCurr[5] && !_ALERTES.Contains(curObj))
						alertIter = Conditionner(DayOfWeek.Saturday, item, alertIter, curObj, null);
					if (lstBoolCurr[6] && !_ALERTES.Contains(curObj))
						alertIter = Conditionner(DayOfWeek.Sunday, item, alertIter, curObj, null);

					restartObj = curObj;

					lstBoolPrev = lstBoolCurr;
					prevItem = item;
				}
			}
			catch (Exception ex)
			{
				// The method name is prefixed to the message, and ex.InnerException is passed on
				// as the inner exception.
				throw new Exception("Method VerifierStabiliteSejour - " + Environment.NewLine + ex.Message, ex.InnerException);
			}

		}
		/// <summary>
		/// Starts with all seven days true, then clears the days before the unit entry and after
		/// the unit exit. Both trims work on the same list, so entry on Tuesday and exit on
		/// Thursday leave only indexes 1 to 3 true.
		/// </summary>
		List<bool> gestionDateES(RefInfosCohSej item)
		{
			try
			{
				List<bool> lstTempTES = new List<bool>() { true, true, true, true, true, true, true };
				int entFinUM = 0;
				int sortDebUM = 0;

				// The entry date is built from day, month and year formatted with strings from
				// MiscMethods.FormatSejNum. Only a result of 0 from CompareSemaines against this
				// row's week trims the list.
				entFinUM = CompareSemaines(item.dDate_Ent_UM.Day.ToString(MiscMethods.FormatSejNum(1678)) + item.dDate_Ent_UM.Month.ToString(MiscMethods.FormatSejNum(1686)) + item.dDate_Ent_UM.Year.ToString(MiscMethods.FormatSejNum(1694)), item.iNumSem, item.sAnnee);

				if (entFinUM == 0)
					lstTempTES = SetValuesToNonFinUM(lstTempTES, item.dDate_Ent_UM.DayOfWeek);

				sortDebUM = CompareSemaines(item.dDate_Sor_UM.Day.ToString(MiscMethods.FormatSejNum(1706)) + item.dDate_Sor_UM.Month.ToString(MiscMethods.FormatSejNum(1714)) + item.dDate_Sor_UM.Year.ToString(MiscMethods.FormatSejNum(1722)), item.iNumSem, item.sAnnee);

				if (sortDebUM == 0)
					lstTempTES = SetValuesToNonDebUM(lstTempTES, item.dDate_Sor_UM.DayOfWeek);

				return lstTempTES;
			}
			catch (Exception ex)
			{
				throw new Exception("Method gestionDateES - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		/// <summary>
		/// Returns the updated run length. A present day resets it to 0, and a missing day raises
		/// it by one. A missing day found with a count of 2 or more records reste, and restart if
		/// given, without duplicates. Absences on Wednesday, Thursday and Friday go 0→1, 1→2, then
		/// alert and 3.
		/// </summary>
		int Conditionner(DayOfWeek dayW, RefInfosCohSej item, int currIter, ErreurSSR reste, ErreurSSR restart)
		{
			try
			{
				if (!item.lJoursPres.Contains(dayW))
				{
					if (currIter >= 2)
					{
						if (!_ALERTES.Contains(reste))
							_ALERTES.Add(reste);

						if (restart != null)
							if (!_ALERTES.Contains(restart))
								_ALERTES.Add(restart);

					}
					currIter++;
				}
				else
					currIter = 0;
				return currIter;
			}
			catch (Exception ex)
			{
				throw new Exception("Method Conditionner - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		/// <summary>
		/// Clears every day before the given one, in place, and returns the same list. Wednesday
		/// clears indexes 0 and 1, and Monday clears nothing.
		/// </summary>
		List<bool> SetValuesToNonFinUM(List<bool> lstBoolCurr, DayOfWeek day)
		{
			try
			{
				if (day != DayOfWeek.Monday)
				{
					lstBoolCurr[0] = false;
					if (day != DayOfWeek.Tuesday)
					{
						lstBoolCurr[1] = false;
						if (day != DayOfWeek.Wednesday)
						{
							lstBoolCurr[2] = false;
							if (day != DayOfWeek.Thursday)
							{
								lstBoolCurr[3] = false;
								if (day != DayOfWeek.Friday)
								{
									lstBoolCurr[4] = false;
									if (day != DayOfWeek.Saturday)
									{
										lstBoolCurr[5] = false;
										if (day != DayOfWeek.Sunday)
										{
											lstBoolCurr[6] = false;
										}
									}
								}
							}
						}
					}
				}
				return lstBoolCurr;
			}
			catch (Exception ex)
			{
				throw new Exception("Method SetValuesToNotCourant - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		/// <summary>
		/// Clears every day after the given one, in place. Thursday clears indexes 6, 5 and 4, and
		/// Sunday clears nothing.
		/// </summary>
		List<bool> SetValuesToNonDebUM(List<bool> lstBoolCurr, DayOfWeek day)
		{
			try
			{
				if (day != DayOfWeek.Sunday)
				{
					lstBoolCurr[6] = false;
					if (day != DayOfWeek.Saturday)
					{
						lstBoolCurr[5] = false;
						if (day != DayOfWeek.Friday)
						{
							lstBoolCurr[4] = false;
							if (day != DayOfWeek.Thursday)
							{
								lstBoolCurr[3] = false;
								if (day != DayOfWeek.Wednesday)
								{
									lstBoolCurr[2] = false;
									if (day != DayOfWeek.Tuesday)
									{
										lstBoolCurr[1] = false;
										if (day != DayOfWeek.Monday)
										{
											lstBoolCurr[0] = false;
										}
									}
								}
							}
						}
					}
				}
				return lstBoolCurr;
			}
			catch (Exception ex)
			{
				throw new Exception("Method SetValuesToNotCourant - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Uses the same multi-RHS join as the stability check.
		/// </summary>
		void VerifierOblSejHebSplitter()
		{
			try
			{
				//récuperation des multiRHS pour verifier la stabilité des sejours (blocs)  
				var infosSej = from m2 in _REF_INFOS_COH_SEJ
							   join m in _REF_INFOS_SEJ.Where(m => m.iNbRHS > 1)
							   on m2.sNumSeqRHA equals m.sNumSeqRHA
							   select m2;

				foreach (var item in infosSej)
				{
					// Seven entries in lJoursPres add an alert. Unlike Conditionner, nothing here
					// checks whether the alert is already present.
					if (item.lJoursPres.Count == 7)
					{
						_ALERTES.Add(new ErreurSSR { sNumSeqRHA = item.sNumSeqRHA, iNumSeqRHS = item.iNumSeqRHS, sCode_Err = MiscMethods.FormatSejNum(2038), sNumSej = item.sNumSej });
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Method VerifierOblSejHebSplitter - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		void RecupererInformationsActes()
		{
			try
			{
				List<string> lstSejErreur = new List<string>();

				// Any stay with at least one week -1 row is set aside entirely.
				lstSejErreur.AddRange(_REF_INFOS_COH_SEJ.Where(m => m.iNumSem == -1).Select(m => m.sNumSej).ToList());

				// Example: stay A with weeks 3 and -1 gives nothing, while stay B with weeks 3 and
				// 4 gives two entries. Rows with week 0 are never taken.
				var infosSej = from m in _REF_INFOS_COH_SEJ
							   where m.iNumSem > 0 && !lstSejErreur.Contains(m.sNumSej)
							   select new ErreurSSR { sNumSeqRHA = m.sNumSeqRHA, iNumSeqRHS = m.iNumSeqRHS, sCode_Err = MiscMethods.FormatSejNum(2154), sNumSej = m.sNumSej };

				_INFOS_ERR.AddRange(infosSej);
			}
			catch (Exception ex)
			{
				throw new Exception("Method RecupererInformationsActes - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		void VerifierExclusions()
		{
			try
			{
				// Rows with no _TRA line of the same number drop out of the join.
				var infosTRA = from m in _REF_INFOS_COH_SEJ
							   join m2 in _TRA
							   on m.iLigne equals m2.iNumLigne
							   select new { m.sNumSej, m.iNumSeqRHS, m.sNumSeqRHA, m2.sNumAdmin };

				foreach (var item in infosTRA)
				{
					// One entry is added for each joined pair whose stay or administrative number
					// is listed.
					if (LstExclusSej.Contains(item.sNumSej) || LstExclusAdmin.Contains(item.sNumAdmin))
						_INFOS_ERR.Add(new ErreurSSR { iNumSeqRHS = item.iNumSeqRHS, sNumSej = item.sNumSej, sNumSeqRHA = item.sNumSeqRHA, sCode_Err = MiscMethods.FormatSejNum(2278) });
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Method VerifierExclusions - " + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
	}
}

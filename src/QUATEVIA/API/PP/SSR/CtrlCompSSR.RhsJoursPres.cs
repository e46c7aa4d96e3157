/*
 * A private nested record in CtrlCompSSR that pairs an RHA number and an RHS number with that
 * entry's presence days, with no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using QUATEVIA.API.PP.COMMUN;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        #region Consts
        #endregion
        #region Enums
        #endregion
        #region Methods

        #endregion

        private class RhsJoursPres
        {
            public string sNumRHA;
            public int iNumRHS;
            public List<DayOfWeek> lJoursPres;
        }
    }
}

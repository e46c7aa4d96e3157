/*
 * Defines string error codes in three groups, prefixed S6, R8 and A9, and exposes each group as a
 * list, plus one combined list. Each list property builds a new List on every read, so a caller
 * can add to or remove from the result without affecting other callers.
 */
using System.Collections.Generic;

namespace QUATEVIA.API.PP.SSR
{
    public static class GENRHACodesErreurs
    {
        public const string PB_STA_SEJ_SEXE = "S600";
        public const string PB_STA_SEJ_DAT_NAISS = "S601";
        public const string PB_STA_SEJ_DATENT = "S602";
        public const string PB_STA_SEJ_DATSOR = "S603";
        public const string PB_STA_SEJ_TYP_HOSP = "S604";
        public const string PB_STA_SEJ_ANNEE = "S605";

        public const string PB_COH_SEJ_NUM_SEM = "R800";
        public const string PB_COH_SEJ_JOURS_COM = "R801";
        public const string PB_COH_SEJ_JOURS_ENT = "R802";
        public const string PB_COH_SEJ_JOURS_SOR = "R803";
        public const string PB_COH_SEJ_PERMISSION = "R804";
        public const string PB_COH_SEJ_PRESENCE_HDJ = "R805";
        public const string PB_COH_SEJ_DAT_SOR_SEJ_NUM_SEM = "R806";

        public const string PB_INTER_SEJ_SEJOURS_SIMUL = "A900";
        public const string PB_INTER_SEJ_DOUBL = "A901";

        /// <summary>
        /// Holds the six S6 codes in declaration order.
        /// </summary>
        public static List<string> OLstErrStab { get { return new List<string> { PB_STA_SEJ_SEXE, PB_STA_SEJ_DAT_NAISS, PB_STA_SEJ_DATENT, PB_STA_SEJ_DATSOR, PB_STA_SEJ_TYP_HOSP, PB_STA_SEJ_ANNEE }; } }

        public static List<string> OLstErrCohSej { get { return new List<string> { PB_COH_SEJ_NUM_SEM, PB_COH_SEJ_JOURS_COM, PB_COH_SEJ_JOURS_ENT, PB_COH_SEJ_JOURS_SOR, PB_COH_SEJ_PERMISSION, PB_COH_SEJ_PRESENCE_HDJ, PB_COH_SEJ_DAT_SOR_SEJ_NUM_SEM}; } }

        public static List<string> OLstErrCohInter { get { return new List<string> { PB_INTER_SEJ_SEJOURS_SIMUL, PB_INTER_SEJ_DOUBL }; } }

        /// <summary>
        /// Appends the three groups as A9, then R8, then S6, giving 2 + 7 + 6 = 15 codes. Swapping
        /// the AddRange calls changes the order callers see.
        /// </summary>
        public static List<string> oLstTotErr {
            get
            {
                List<string> oLst = new List<string>();
                oLst.AddRange(OLstErrCohInter);
                oLst.AddRange(OLstErrCohSej);
                oLst.AddRange(OLstErrStab);
                return oLst;
            }
        }


    }
}

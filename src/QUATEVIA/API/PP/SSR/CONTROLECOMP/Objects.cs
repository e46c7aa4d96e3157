/*
 * Parses fixed-width input lines by absolute character offsets. InfosRHS.Parse reads two count
 * fields at offsets 173 and 175 to find a trailing block of 29-character entries, which
 * InfosCdArr.Parse cuts into a list. Presence days are a seven-character, Monday-first flag
 * string, and two static helpers convert it to and from a list of DayOfWeek. A static counter
 * numbers each line that parses fully, and Init resets it to 1, so calling it before a new input
 * restarts numbering.
 */
using QUATEVIA.API.PP.COMMUN;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUATEVIA.API.PP.SSR.CONTROLECOMP
{
    public class InfosCdArr
    {
        private string _sDblCodeEtIntervenant = string.Empty; //7 CdArr + 2 Intervenant
        private string _sCodeIntervenant = string.Empty;
        private string _sCode = string.Empty;
        /// <summary>
        /// Read from the two characters at offset 19 of the entry, with 99 passed to SafeConvert as
        /// the default argument.
        /// </summary>
        private int _iNbReal;

        #region properties

        public string sDblCodeEtIntervenant
        {
            get { return _sDblCodeEtIntervenant; }
        }

        public string sCodeIntervenant
        {
            get { return _sCodeIntervenant; }
        }

        public string sCode
        {
            get { return _sCode; }
        }

        public int iNbReal
        {
            get { return _iNbReal; }
        }

        #endregion properties

        /// <summary>
        /// Needs at least 21 characters: the code is characters 0 to 6, the intervenant is
        /// characters 16 and 17, and the count is characters 19 and 20, so the combined field holds
        /// 9 characters.
        /// </summary>
        private static InfosCdArr ParseUnCdArr(string f)
        {
            return new InfosCdArr { _sCodeIntervenant = f.Substring(16, 2), _sCode = f.Substring(0, 7), _sDblCodeEtIntervenant = f.Substring(0, 7) + f.Substring(16, 2), _iNbReal = Utils.SafeConvert<int>(f.Substring(19, 2), 99) };
        }
        /// <summary>
        /// Splits the block into consecutive chunks of iTailleCdArr characters. An empty string
        /// gives an empty list, and the length must be a multiple of the chunk size or the final
        /// Substring throws.
        /// </summary>
        public static List<InfosCdArr> Parse(string sChaine, int iTailleCdArr)
        {
            List<InfosCdArr> lCdArrReturn = new List<InfosCdArr>();
            int indice = 0;
            while (indice < sChaine.Length)
            {
                lCdArrReturn.Add(ParseUnCdArr(sChaine.Substring(indice, iTailleCdArr)));
                indice += iTailleCdArr;
            }
            return lCdArrReturn;
        }
    }

    public class InfosRHS
    {
        #region consts
        /// <summary>
        /// Offsets and sizes of the variable part: a 2-digit diagnosis count, a 3-digit CdArr
        /// count, 8 characters per diagnosis and 29 per CdArr entry.
        /// </summary>
        private const int iPOS_NBDIAG = 173;
        private const int iTAILLE_NBDIAG = 2;
        private const int iTAILLE_INFOSDIAG = 8;
        private const int iPOS_NBCDARR = 175;
        private const int iTAILLE_NBCDARR = 3;
        private const int iTAILLE_INFOSCDARR = 29;
        /// <summary>
        /// The fixed part ends at 180; diagnosis entries follow it, then the CdArr entries.
        /// </summary>
        private const int iTAILLE_FIXE = 180;
        #endregion consts

        private string _sNumSej;                        //7
        private string _sSexe;                          //1
        private DateTime _dDateNaissance;               //8
        private string _sTypeHospit;                    //1
        private int _iNumSem;                           //2
        private string _sAnneeSem;                      //4
        private DateTime _dDateEntSej;                  //8
        private DateTime _dDateSorSej;                  //8
        /// <summary>
        /// Built from seven flag characters, so days absent from the line are simply missing from
        /// the list.
        /// </summary>
        private List<DayOfWeek> _lJoursPres;            //7
        private DateTime _dDateEntUm;                   //8
        private DateTime _dDateSorUm;                   //8
        private string _sMvtEnt;                        //2
        private string _sMvtSor;                        //2
        //Liste des CdArr
        private List<InfosCdArr> _lCdArr;

        //ligne du fichier output pour debug
        private Int64 _ligne;

        /// <summary>
        /// Shared by every instance and only advanced when a line parses fully, so Ligne is the
        /// ordinal of complete lines since the last Init.
        /// </summary>
        private static int count = 1;

        #region properties
        public string sNumSej
        {
            get { return _sNumSej; }
            set { _sNumSej = value; }
        }

        public string sSexe
        {
            get { return _sSexe; }
            set { _sSexe = value; }
        }

        public DateTime dDateNaissance
        {
            get { return _dDateNaissance; }
            set { _dDateNaissance = value; }
        }

        public string sTypeHospit
        {
            get { return _sTypeHospit; }
            set { _sTypeHospit = value; }
        }

        public int iNumSem
        {
            get { return _iNumSem; }
            set { _iNumSem = value; }
        }

        public string sAnneeSem
        {
            get { return _sAnneeSem; }
            set { _sAnneeSem = value; }
        }

        public DateTime dDateEntSej
        {
            get { return _dDateEntSej; }
            set { _dDateEntSej = value; }
        }

        public DateTime dDateSorSej
        {
            get { return _dDateSorSej; }
            set { _dDateSorSej = value; }
        }

        public List<DayOfWeek> lJoursPres
        {
            get { return _lJoursPres; }
            set { _lJoursPres = value; }
        }

        public DateTime dDateEntUm
        {
            get { return _dDateEntUm; }
            set { _dDateEntUm = value; }
        }

        public DateTime dDateSorUm
        {
            get { return _dDateSorUm; }
            set { _dDateSorUm = value; }
        }

        public string sMvtEnt
        {
            get { return _sMvtEnt; }
            set { _sMvtEnt = value; }
        }

        public string sMvtSor
        {
            get { return _sMvtSor; }
            set { _sMvtSor = value; }
        }

        public List<InfosCdArr> lCdArr
        {
            get { return _lCdArr; }
        }

        public Int64 Ligne
        {
            get { return _ligne; }
            set { _ligne = value; }
        }

        #endregion properties

        /// <summary>
        /// parse la ligne RHS
        /// </summary>
        public static InfosRHS Parse(string sChaine)
        {
            try
            {
                // These Substring calls need at least 178 characters, otherwise an exception is
                // thrown before the length check below.
                int nbDiags = Utils.SafeConvert<int>(sChaine.Substring(iPOS_NBDIAG, iTAILLE_NBDIAG), 99);
                int nbCdArr = Utils.SafeConvert<int>(sChaine.Substring(iPOS_NBCDARR, iTAILLE_NBCDARR), 999);

                // Example: 3 diagnoses and 2 CdArr entries give posCdArr = 180 + 3 * 8 = 204 and
                // tailleCdArr = 2 * 29 = 58, so the line must hold at least 262 characters.
                int posCdArr = iTAILLE_FIXE + nbDiags * iTAILLE_INFOSDIAG;
                int tailleCdArr = nbCdArr * iTAILLE_INFOSCDARR;
                
                // A line too short for its declared entries returns an InfosRHS with every field
                // at its default: lCdArr is null and the counter is not advanced.
                if (sChaine.Length >= posCdArr + tailleCdArr)
                {
                    // Fields are read at fixed offsets. Unit entry and exit dates sit at 95 and
                    // 105, each followed by its 2-character movement code at 103 and 113. Only the
                    // stay number is trimmed.
                    return new InfosRHS
                    {
                        _sNumSej = sChaine.Substring(25, 7).Trim(),
                        _sSexe = sChaine.Substring(88, 1),
                        _dDateNaissance = Utils.Parse2DateTimeOrDefault(sChaine.Substring(80, 8), Utils.DATE_FIN_DEFAUT),
                        _sTypeHospit = sChaine.Substring(94, 1),
                        _iNumSem = Utils.SafeConvert<int>(sChaine.Substring(115, 2), 99),
                        _sAnneeSem = sChaine.Substring(117, 4),
                        _dDateEntSej = Utils.Parse2DateTimeOrDefault(sChaine.Substring(64, 8), Utils.DATE_DEB_DEFAUT),
                        _dDateSorSej = Utils.Parse2DateTimeOrDefault(sChaine.Substring(72, 8), Utils.DATE_FIN_DEFAUT),
                        _lJoursPres = ReturnJourneesPresList(sChaine.Substring(121, 7)),
                        _dDateEntUm = Utils.Parse2DateTimeOrDefault(sChaine.Substring(95, 8), Utils.DATE_DEB_DEFAUT),
                        _dDateSorUm = Utils.Parse2DateTimeOrDefault(sChaine.Substring(105, 8), Utils.DATE_FIN_DEFAUT),
                        _sMvtEnt = sChaine.Substring(103, 2),
                        _sMvtSor = sChaine.Substring(113, 2),
                        _lCdArr = InfosCdArr.Parse(sChaine.Substring(posCdArr, tailleCdArr), iTAILLE_INFOSCDARR),
                        //debug
                        _ligne = count++
                    };
                }
                else
                    return new InfosRHS();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        /// <summary>
        /// Position 0 is Monday through position 6 Sunday, and only the character '1' marks
        /// presence. For example "1010000" gives Monday and Wednesday. Needs at least seven
        /// characters, or indexing throws.
        /// </summary>
        public static List<DayOfWeek> ReturnJourneesPresList(string sChaine)
        {
            List<DayOfWeek> lJoursPres = new List<DayOfWeek>();
            for (int i = 0; i < 7; i++)
            {
                switch (i)
                {
                    case 0:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Monday);
                        break;
                    case 1:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Tuesday);
                        break;
                    case 2:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Wednesday);
                        break;
                    case 3:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Thursday);
                        break;
                    case 4:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Friday);
                        break;
                    case 5:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Saturday);
                        break;
                    case 6:
                        if (sChaine[i] == '1')
                            lJoursPres.Add(DayOfWeek.Sunday);
                        break;
                    default:
                        break;
                }
            }

            return lJoursPres;
        }

        /// <summary>
        /// The inverse of ReturnJourneesPresList: each day adds 1 or 0 through
        /// Convert.ToInt32(bool), so list order and duplicates do not matter. For example Friday
        /// and Monday give "1000100".
        /// </summary>
        public static string ReturnJourPresString(List<DayOfWeek> lJourPresCurr)
        {
            string sCodeJour = string.Empty;
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Monday));
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Tuesday));
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Wednesday));
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Thursday));
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Friday));
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Saturday));
            sCodeJour += Convert.ToInt32(lJourPresCurr.Contains(DayOfWeek.Sunday));
            return sCodeJour;
        }

        /// <summary>
        /// After this call, the next fully parsed line gets Ligne 1.
        /// </summary>
        public static void Init()
        {
            count = 1;
        }
    }
}

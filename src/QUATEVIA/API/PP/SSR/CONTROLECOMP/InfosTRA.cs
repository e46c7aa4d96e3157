/*
 * Parses fixed-width record lines into InfosTRA and InfosANO by character offset, and declares
 * plain field holders for the stability, stay-coherence, inter-stay-coherence and arrival-code
 * checks. InfosTRA starts with visible placeholder values and is normally built by its static
 * Parse. InfosANO has read-only properties, so outside the class it is filled only by Parse.
 * Neither parser checks the line length, so a short or null line throws instead of giving a
 * partial object.
 */
using System;
using System.Collections.Generic;

namespace QUATEVIA.API.PP.SSR.CONTROLECOMP
{
    
    public class InfosTRA
    {
        #region Déclarations variables
        //Taille : 7
        private string _sNumSeqRHA = string.Empty;
        //Taille : 7
        private string _sNumSej = string.Empty;
        //Taille : 3
        private int _iNumSeqRHS;
        //Taille : 20
        private string _sNumAdmin = string.Empty;
        /// <summary>
        /// Read from offset 43 over ten characters; a blank or non-numeric field becomes
        /// 9999999999.
        /// </summary>
        private long _iNumLigne;// Numero de ligne du fichier
        #endregion

        #region Propriétés
        public string sNumSeqRHA
        {
            get
            {
                return _sNumSeqRHA;
            }
            set
            {
                _sNumSeqRHA = value;
            }
        }
        public string sNumSej
        {
            get
            {
                return _sNumSej;
            }
            set
            {
                _sNumSej = value;
            }
        }
        public int iNumSeqRHS
        {
            get
            {
                return _iNumSeqRHS;
            }
            set
            {
                _iNumSeqRHS = value;
            }
        }
        public string sNumAdmin
        {
            get
            {
                return _sNumAdmin;
            }
            set
            {
                _sNumAdmin = value;
            }
        }
        public long iNumLigne
        {
            get
            {
                return _iNumLigne;
            }
            set
            {
                _iNumLigne = value;
            }
        }
        /// <summary>
        /// Numéro de séquence RHA en entier
        /// </summary>
        public int iNumRHA
        {
            get
            {
                // Converted again on each read, with no caching. A padded value such as "0000012"
                // gives 12, while a non-numeric value, including the constructor placeholder,
                // throws FormatException.
                return Convert.ToInt32(_sNumSeqRHA);
            }
        }
        #endregion

        #region Constructeurs
        /// <summary>
        /// Placeholders mark fields that were never parsed, so they show up in ToString output; the
        /// RHS sequence and line number keep their zero default.
        /// </summary>
        public InfosTRA()
        {
            //base
            _sNumSeqRHA = "NumSeqRHA?";
            _sNumSej = "NumSej?";
            _sNumAdmin = "NumAdmin?";
        }
        #endregion

        #region Méthodes
        public static InfosTRA Parse(string sChaine)
        {
            // Offsets are 0-6 for the RHA sequence (kept untrimmed), 7-13 for the stay number,
            // 14-16 for the RHS sequence, 17-36 for the admin number and 43-52 for the line
            // number; characters 37-42 are skipped. A line shorter than 53 characters makes
            // Substring throw. SafeConvert turns an empty or unconvertible field into its default,
            // so "012" in the RHS field gives 12 and "ABC" gives 999.
            InfosTRA _InfosTRA = new InfosTRA()
            {
                _sNumSeqRHA = sChaine.Substring(0, 7),
                _sNumSej = sChaine.Substring(7, 7).Trim(),
                _iNumSeqRHS = COMMUN.Utils.SafeConvert<int>(sChaine.Substring(14, 3), 999),
                _sNumAdmin = sChaine.Substring(17, 20).Trim(),
                _iNumLigne = COMMUN.Utils.SafeConvert<long>(sChaine.Substring(43, 10), 9999999999L) // champs rempli de 0 à la fin
            };
            return _InfosTRA;
        }

        public override string ToString() 
        {
            string _strResultat = "";
            // Only the RHA sequence, stay number and admin number are joined with pipes, so two
            // records that differ only in RHS sequence or line number print the same.
            _strResultat = _sNumSeqRHA + "|" + _sNumSej + "|" + _sNumAdmin;
            return _strResultat;
        }

        #endregion
    }

    public class InfosANO
    {
        #region Déclarations variables
        private string _sNumANO;
        private string _sCR_Sexe;
        private string _sCR_SS;
        private string _sCR_DateN;
        private string _sCR_NumAdmin;
        private string _sNumRHA;
        #endregion

        #region Propriétés
        /// <summary>
        /// Cette propriété permet d'isoler le numero d'ANO dans la chaine
        /// </summary>
        public string sNumANO 
        {
            get
            {
                return _sNumANO;
            }
        }
        public string sCR_Sexe 
        {
            get
            {
                return _sCR_Sexe;
            }
        }
        public string sCR_SS 
        {
            get
            {
                return _sCR_SS;
            }
        }
        public string sCR_DateN 
        {
            get
            {
                return _sCR_DateN;
            }
        }
        public string sCR_NumAdmin 
        {
            get
            {
                return _sCR_NumAdmin;
            }
        }
        public string sNumRHA 
        {
            get
            {
                return _sNumRHA;
            }
        }
        #endregion

        #region Méthodes
        ///<summary>
        /// --Methode    : Parse
        /// --Objet      : Isolation des différents champs de la chaine passée en parametre
        /// --Parametres : string sChaine
        /// --Retour     : InfosANO
        /// </summary>
        public static InfosANO Parse(string sChaine)
        {
            // sCR_SS, sCR_DateN, sCR_Sexe and sCR_NumAdmin are single characters at 21, 22, 23 and
            // 24. The 17-character ANO number is at 30-46 and the RHA number at 52-58, all
            // untrimmed. The line needs at least 59 characters.
            InfosANO _InfosANO = new InfosANO()
            {
                _sNumANO = sChaine.Substring(30, 17),
                _sCR_SS = sChaine.Substring(21, 1),
                _sCR_DateN = sChaine.Substring(22, 1),
                _sCR_Sexe = sChaine.Substring(23, 1),
                _sCR_NumAdmin = sChaine.Substring(24, 1),
                _sNumRHA = sChaine.Substring(52, 7)
            };

            return _InfosANO;
        }

        public InfosANO()
        {
            // Empty strings rather than null let callers compare or concatenate the properties of
            // an unparsed instance without a null check.
            _sNumANO = string.Empty;
            _sCR_Sexe = string.Empty;
            _sCR_SS = string.Empty;
            _sCR_DateN = string.Empty;
            _sCR_NumAdmin = string.Empty;
            _sNumRHA = string.Empty;
        }
        #endregion

    }

    /// <summary>
    /// Cette classe contient les parametres devant etre récupérer
    /// afin de controler la stabilité de l'IGS2 
    /// </summary>
    public class RefInfosStabilite
    {
        /// <summary>
        /// Public fields with no defaults: strings start null and DateTime fields start at
        /// DateTime.MinValue until the caller assigns them.
        /// </summary>
        public string sNumSeqRHA;
        public int iNumSeqRHS;
        public string sNumSej;
        public DateTime dDateNaiss;
        public string sTypeHosp;
        public string sAnnee;
        public string sSexe;
        public DateTime dDate_Ent_Sej;
        public DateTime dDate_Sor_Sej;
        public int iNbRHS;

        //groupement, GMT, âges et intervenant de référence
        public string sDefGroupementTypo;
        public string sConstGroupementTypo;
        public string sGMT;
        public string sDefGMT;
        public string sAgeGyneco;
        public string sAgeDebutActivitePsy;
        public string sIntRef;
    }

    /// <summary>
    /// Cette classe contient les parametres devant etre récupérer
    /// afin de controler la cohérence des sejours
    /// </summary>
    public class RefInfosCohSej
    {
        public string sNumSeqRHA;
        public int iNumSeqRHS;
        public string sNumSej;
        public string sNumAdmin;
        public int iNumSem;
        public string sAnnee;
        /// <summary>
        /// Not initialised here; it stays null until the caller assigns a list.
        /// </summary>
        public List<DayOfWeek> lJoursPres;
        public string sTypHosp;
        public string sMvtEnt;
        public string sMvtSor;
        public DateTime dDate_Ent_UM;
        public DateTime dDate_Sor_UM;
        public DateTime dDate_Sor_Sej;
        public long iLigne;

    }

    /// <summary>
    /// Cette classe contient les parametres devant etre récupérer
    /// afin de controler la cohérence inter s2ejours
    /// </summary>
    public class RefInfosCohInter
    {
        public string sNumSeqRHA;
        public int iNumSeqRHS;
        public string sNumSej;
        public string sNumANO;

        /// <summary>
        /// These flags are booleans here, whereas InfosANO keeps sCR_Sexe, sCR_SS and sCR_DateN as
        /// one-character strings.
        /// </summary>
        public bool bCRSexe;
        public bool bCRSS;
        public bool bCRDateN;
        public string sNumAdmin;
        public string sTypHosp;

        public DateTime dDate_Ent_Sej;
        public DateTime dDate_Sor_Sej;

        //paramètres de réadaptation récupérés
        public bool LRecupParamRehabA;
        public bool LRecupParamRehabP;
    }

    /// <summary>
    /// Cette classe contient les parametres devant etre récupérer
    /// afin de controler les Codes Arrivée
    /// </summary>
    public class RefInfosCtrlCdArr
    {
        public string sNumSeqRHA;
        public int iNumSeqRHS;
        public string sNumSej;
        public string sTypeHosp;
        /// <summary>
        /// Not initialised, so it is null until the caller assigns a list.
        /// </summary>
        public List<InfosCdArr> OlstCdArr; // liste d'infos CdArr 
    }


}

/*
 * InfosRHA and InfosSHA cut fields from two kinds of fixed-width output lines at the zero-based
 * offsets declared in their constants. InfosRHA reuses InfosRHS.ReturnJourneesPresList for its
 * seven presence flags. InfosSHA.Parse extracts only the RHA sequence number.
 */
using System;
using System.Collections.Generic;

namespace QUATEVIA.API.PP.SSR.CONTROLECOMP
{
    public class InfosRHA
    {
        //RHA
        //Numero de sequence
        public const int iPOS_NUMSEQRHA = 52;
        /// <summary>
        /// Each iPOS constant is a zero-based Substring start and each iTAILLE constant is its
        /// length.
        /// </summary>
        public const int iTAILLE_NUMSEQRHA = 7;
        //Numero d'ordre
        public const int iPOS_NUMSEQRHS = 59;
        public const int iTAILLE_NUMSEQRHS = 3;
        //GMD
        public const int iPOS_GMD = 27;
        public const int iTAILLE_GMD = 5;
        //Code retour 
        public const int iPOS_CODERET = 32;
        public const int iTAILLE_CODERET = 3;    
        //IVA
        public const int iPOS_IVA = 35;
        public const int iTAILLE_IVA = 5;
        //jours de presence
        public const int iPOS_JOURSPRES = 101;
        public const int iTAILLE_JOURSPRES = 7;

        private string _sNumSeqRHA;
        private string _sNumSeqRhs;
        private string _sCMC;
        private string _sGMD;
        private List<DayOfWeek> _lJoursPres;        
        private string _sCodeRetour;
        private string _sIVA;
        private long _ligne;
        /// <summary>
        /// Like _ligne, this is not set by Parse and stays 0 until a caller assigns it.
        /// </summary>
        private long _iLigDeb;

        #region properties
        public string sNumSeqRHA
        {
            get { return _sNumSeqRHA; }
            set { _sNumSeqRHA = value; }
        }

        public string sNumSeqRhs
        {
            get { return _sNumSeqRhs; }
            set { _sNumSeqRhs = value; }
        }

        public string sCMC
        {
            get { return _sCMC; }
            set { _sCMC = value; }
        }

        public string sGMD
        {
            get { return _sGMD; }
            set { _sGMD = value; }
        }

        public List<DayOfWeek> lJoursPres
        {
            get { return _lJoursPres; }
            set { _lJoursPres = value; }
        }

        public string sCodeRetour
        {
            get { return _sCodeRetour; }
            set { _sCodeRetour = value; }
        }

        public string sIVA
        {
            get { return _sIVA; }
            set { _sIVA = value; }
        }

        public long Ligne
        {
            get { return _ligne; }
            set { _ligne = value; }
        }

        public long iLigDeb
        {
            get { return _iLigDeb; }
            set { _iLigDeb = value; }
        }

        #endregion properties

        /// <summary>
        /// The line needs at least 108 characters, because the presence flags end at 101 + 7. sCMC
        /// is the first two characters of the 5-character GMD field at offset 27. Values are kept
        /// untrimmed.
        /// </summary>
        public static InfosRHA Parse(string sChaine)
        {

            return new InfosRHA
            {
                _sNumSeqRHA = sChaine.Substring(iPOS_NUMSEQRHA, iTAILLE_NUMSEQRHA),
                _sNumSeqRhs = sChaine.Substring(iPOS_NUMSEQRHS, iTAILLE_NUMSEQRHS),
                _sCMC = sChaine.Substring(iPOS_GMD, 2),
                _sGMD = sChaine.Substring(iPOS_GMD, iTAILLE_GMD),
                _sCodeRetour = sChaine.Substring(iPOS_CODERET, iTAILLE_CODERET),
                _sIVA = sChaine.Substring(iPOS_IVA, iTAILLE_IVA),
                _lJoursPres = InfosRHS.ReturnJourneesPresList(sChaine.Substring(iPOS_JOURSPRES, iTAILLE_JOURSPRES))
            };

        }

    }

    public class InfosSHA
    {
        //SHA
        //Numero de sequence
        public const int iPOS_NUMSEQRHA = 15;
        public const int iTAILLE_NUMSEQRHA = 7;
        //Nombre de CMC
        public const int iPOS_NB_CMC = 42;
        public const int iTAILLE_NB_CMC = 2;
        //Nombre de GMD
        public const int iPOS_NB_GMD = 44;
        public const int iTAILLE_NB_GMD = 2;

        private string _sNumSeqRHA;

        #region properties
        public string sNumSeqRHA
        {
            get { return _sNumSeqRHA; }
            set { _sNumSeqRHA = value; }
        }
        #endregion properties

        /// <summary>
        /// Needs at least 22 characters. The sequence number sits at offset 15 here, against 52 in
        /// RHA lines.
        /// </summary>
        public static InfosSHA Parse(string sChaine)
        {
            return new InfosSHA
            {
                _sNumSeqRHA = sChaine.Substring(iPOS_NUMSEQRHA, iTAILLE_NUMSEQRHA)
            };
        }
    }
}

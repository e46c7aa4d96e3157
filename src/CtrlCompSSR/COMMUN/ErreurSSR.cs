namespace CtrlCompSSR.COMMUN
{
    using System.Collections.Generic;

    public class ErreurSSR
    {
        //cle logique de l'erreur
        public string sNumSej;
        public string sNumSeqRHA;
        public int iNumSeqRHS;
        public string sCode_Err;

        //semaine, ligne du fichier et indicateur d'erreur ignorée
        public int iNumSem;
        public long Ligne;
        public int iNO_IGNR;

        //commentaire et valeurs comparées par le contrôle
        public string sCom;
        public string sChampCalcul1;
        public string sChampCalcul2;
        public string sValeurAttendu;

        /// <summary>
        /// Methode qui permet de vérifier que deux erreurs sur le même séjour ne sont pas identique
        /// cas survenant dans la cohérence des sous séquence
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        public static bool Equals(ErreurSSR A, ErreurSSR B) 
        {
            if (A.sNumSej == B.sNumSej && 
                A.iNumSeqRHS == B.iNumSeqRHS && 
                A.sNumSeqRHA == B.sNumSeqRHA && 
                A.sCode_Err == B.sCode_Err) 
            {
                return true;
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// Contains hides List.Contains so that duplicate detection uses the field comparison above
    /// rather than reference equality.
    /// </summary>
    public class Liste : List<ErreurSSR> 
    {
        public bool Contains(ErreurSSR A)
        {
            // Linear scan: checking each new error against the list is O(n).
            foreach (ErreurSSR erreur in this)
            {
                if (ErreurSSR.Equals(A, erreur)) 
                {
                        return true;
                }
            }
            return false;
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace QUATEVIA.API.PP.COMMUN
{
    public static class Utils
    {
        public static string DATE_FORMAT = "ddMMyyyy";
        public static string DATE_FORMAT_4_TEXTFILE = "dd/MM/yyyy";
        public static DateTime DATE_DEB_DEFAUT = new DateTime(1880, 01, 01);
        public static DateTime DATE_FIN_DEFAUT = new DateTime(2099, 12, 31);
        public static System.Globalization.CultureInfo DATE_PROVIDER = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Types d'hospitalisation (RHS position 94) incompatibles entre deux séjours d'un patient :
        /// deux séjours à temps complet ne peuvent se chevaucher, un séjour à temps complet et un
        /// séjour à temps partiel ne peuvent partager un jour de présence.
        /// </summary>
        public static List<string> DATE_DEB_COMP = new List<string> { "1" };
        public static List<string> DATE_DEB_INCOMP = new List<string> { "1" };
        public static List<string> INTER_COMP = new List<string> { "1" };
        public static List<string> INTER_INCOMP = new List<string> { "2", "3" };

        /// <summary>
        /// Seeding with the current millisecond gives only 1000 possible sequences.
        /// </summary>
        static Random random = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Returns sorted distinct indices in [0, TaillePopu). Each pass draws the missing count
        /// again until there are TailleEchan distinct values. When the sample is not smaller than
        /// the population, all indices are returned.
        /// </summary>
        public static IEnumerable<int> TAS(int TailleEchan, int TaillePopu)
        {
            List<int> lst = new List<int>();
            int etape = TailleEchan;
            IEnumerable<int> resultat = null;

            if (TaillePopu > TailleEchan)
            {
                while (etape != 0)
                {
                    for (int i = 0; i < etape; i++)
                    {
                        lst.Add(random.Next(0, TaillePopu));
                    }

                    // Deferred query, re-evaluated on Count() and by the caller. Because lst grows
                    // by exactly the missing count, the last pass can end with more than
                    // TailleEchan distinct values in total.
                    resultat = lst.Distinct().OrderBy(x => x);
                    etape = TailleEchan - resultat.Count();
                }
            }
            else
            {
                resultat = Enumerable.Range(0, TaillePopu);
            }

            return resultat;
        }

        /// <summary>
        /// convertir une chaine de caractère ddMMyyyy en datetime
        /// </summary>
        /// <param name="str2parse">chaine de caractere type ddMMyyyy </param>
        /// <param name="defaut_datime">si le parse échoue on rentre une date par défaut</param>
        /// <returns></returns>
        public static DateTime Parse2DateTimeOrDefault(string str2parse, DateTime default_datime)
        {
            DateTime Result;

            try
            {
                // Reads ddMMyyyy by position: "29022024" gives 29 February 2024. Null, short or
                // invalid input, such as "31022023", returns the default.
                Result = new DateTime(int.Parse(str2parse.Substring(4, 4)), int.Parse(str2parse.Substring(2, 2)), int.Parse(str2parse.Substring(0, 2)));
            }
            catch
            {
                Result = default_datime;
            }

            return Result;
        }

        /// <summary>
        /// Recherche le dernier jour d'une période (mois) et de son année (date de l'unité médicael) 
        /// </summary>
        /// <param name="period">correspond au mois ou la date doit etre controler 1 à 12 représente janvier à décembre</param>
        /// <param name="year">annee en format int32</param>
        /// <returns>retourne la date comleté</returns>
        public static DateTime LastDayOfPeriod(int period, int year)
        {
            int lastday;
            int lastmonth;

            DateTime lastDate;

            try
            {
                lastday = 31;
                lastmonth = period;

                // Example: period 2 in 2024 gives 29 February 2024, and period 4 gives 30 April.
                switch (period)
                {
                    case 1: case 3: case 5: case 7: case 8: case 10: case 12:
                        lastday = 31;
                        break;
                    case 4: case 6: case 9: case 11:
                        lastday = 30;
                        break;
                    case 2:
                        //test s'il s'agit d'une annee bissextile
                        if (DateTime.IsLeapYear(year))
                        {
                            lastday = 29;
                        }
                        else 
                        {lastday = 28;}

                        break;
                    default:
                        // A period outside 1 to 12 falls back to 31 December of the same year.
                        lastmonth = 12;
                        break;
                }
                lastDate = new DateTime(year, lastmonth, lastday);
            }
            catch 
            {
                // An out-of-range year, such as 0, makes the constructor throw and gives 31
                // December 2099.
                lastDate = Utils.DATE_FIN_DEFAUT;
            }
            
            return lastDate;
        }

        public static T SafeConvert<T>(string s, T defaultValue)
        {
            try
            {
                // Null and empty text both return the default without attempting a conversion.
                if (string.IsNullOrEmpty(s))
                {
                    return defaultValue;
                }
                else
                {
                    // ChangeType uses the current culture; whitespace or overflow throws and
                    // returns the default.
                    return (T)Convert.ChangeType(s, typeof(T));
                }

            }
            catch
            {
                return defaultValue;
            }
        }
    }

}

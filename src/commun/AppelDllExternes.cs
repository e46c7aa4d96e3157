/*
 * Calls two native functions through P/Invoke, passing .NET strings as ANSI text by default.
 * genrha in genrha.dll uses the cdecl convention, and no_semaine in nosem.dll uses stdcall.
 * goGenrha wraps any failure in a new exception naming the DLL, while CalculNumSem lets failures
 * propagate unchanged.
 */
namespace commun
{
    using System;

    using System.Runtime.InteropServices;

    public class AppelDllExternes
    {
        //genrha
        [DllImport("genrha.dll", EntryPoint = "genrha", CallingConvention = CallingConvention.Cdecl)]
        static extern int genrha(String FicEntree,
                                 String FicSortie,
                                 String Mois,
                                 String Annee,
                                 String TypTraitement,
                                 String VerGenrha,
                                 String RepSortie,
                                 String RepTable);

        //no_semaine
        [DllImport("nosem.dll", EntryPoint = "no_semaine", CallingConvention = CallingConvention.StdCall)]
        static extern Int32 no_semaine(String sDate);

        /// <summary>
        /// Returns the native integer result unchanged. Any exception, such as a missing DLL or
        /// entry point, is rethrown as a plain Exception holding "genrha.dll" and the original
        /// message on two lines; the original type and stack trace are not kept.
        /// </summary>
        public static int goGenrha(string FicEntree, string FicSortie, string Mois, string Annee, string TypTraitement, string VerGenrha, string RepSortie, string RepTable)
        {
            try
            {
                return genrha(FicEntree, FicSortie, Mois, Annee, TypTraitement, VerGenrha, RepSortie, RepTable);
            }
            catch (Exception exc)
            {
                throw new Exception("genrha.dll" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Calcule le numero de semaine
        /// </summary>
        /// <param name="sDate">date au format j/m/aaaa</param>
        /// <returns>retourne l'année et la semaine ISO au format aaaass</returns>
        public static Int32 CalculNumSem(string sDate)
        {
            return no_semaine(sDate);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CtrlCompSSR.Tests
{
    /// <summary>
    /// Writes the six input files of a control run, in their fixed-width layouts, into a
    /// temporary folder, and runs the control on them as a host does.
    /// </summary>
    internal sealed class Jeu : IDisposable
    {
        public const string PATIENT = "PATIENT0000000001";

        public readonly string sDossier = Directory.CreateTempSubdirectory("ctrlcompssr").FullName;
        public readonly List<string> RHS = new List<string>();
        public readonly List<string> TRA = new List<string>();
        public readonly List<string> ANO = new List<string>();
        public readonly List<string> RHA = new List<string>();
        public readonly List<string> SHA = new List<string>();
        public readonly List<string> LEG = new List<string>();

        public static string Ligne(int iTaille, params (int iPos, string sVal)[] champs)
        {
            var c = new string(' ', iTaille).ToCharArray();
            foreach (var (iPos, sVal) in champs)
                sVal.CopyTo(0, c, iPos, sVal.Length);
            return new string(c);
        }

        /// <summary>
        /// One stay: its RHS (unit entry, unit exit, week, presence days), a TRA and an RHA line
        /// each, one ANO and one SHA line. The stay's entry and exit are its first unit entry
        /// and last unit exit; the RHA sequence is the stay number's last 7 characters.
        /// </summary>
        public void Sejour(string sNumSej, string sTypHosp, params (string sEntUM, string sSorUM, int iSem, string sJours)[] lRhs)
        {
            Sejour(sNumSej, sTypHosp, PATIENT, "ADM" + sNumSej, lRhs);
        }

        public void Sejour(string sNumSej, string sTypHosp, string sPatient, string sAdmin, params (string sEntUM, string sSorUM, int iSem, string sJours)[] lRhs)
        {
            string sRha = sNumSej.PadLeft(7, '0');
            for (int i = 0; i < lRhs.Length; i++)
            {
                var r = lRhs[i];
                RHS.Add(Ligne(180, (25, sNumSej), (64, lRhs[0].sEntUM), (72, lRhs[lRhs.Length - 1].sSorUM), (80, "01011950"),
                    (88, "1"), (94, sTypHosp), (95, r.sEntUM), (103, "08"), (105, r.sSorUM), (113, "08"),
                    (115, r.iSem.ToString("00")), (117, "2024"), (121, r.sJours), (173, "00"), (175, "000")));
                TRA.Add(Ligne(53, (0, sRha), (7, sNumSej), (14, (i + 1).ToString("000")), (17, sAdmin), (43, RHS.Count.ToString("0000000000"))));
                RHA.Add(Ligne(108, (27, "0801A"), (32, "000"), (35, "00000"), (52, sRha), (59, (i + 1).ToString("000")), (101, r.sJours)));
            }
            ANO.Add(Ligne(59, (21, "0000"), (30, sPatient), (52, sRha)));
            SHA.Add(Ligne(42, (0, "SHA"), (15, sRha)));
        }

        public void Leg(string sRha, int iRhs, params string[] codes)
        {
            LEG.Add(Ligne(300, (3, "000000001000001"), (18, sRha), (26, iRhs.ToString("000")), (30, string.Join(" ", codes))));
        }

        public string Chemin(string sNom) { return Path.Combine(sDossier, sNom); }

        /// <summary>
        /// Writes the files and returns a control set on them, as the example does.
        /// </summary>
        public QUATEVIA.API.PP.SSR.CtrlCompSSR Controle()
        {
            File.WriteAllLines(Chemin("ssr.rhs"), RHS);
            File.WriteAllLines(Chemin("ssr.tra"), TRA);
            File.WriteAllLines(Chemin("ssr.ano"), ANO);
            File.WriteAllLines(Chemin("ssr.rha"), RHA);
            File.WriteAllLines(Chemin("ssr.sha"), SHA);
            File.WriteAllLines(Chemin("ssr.leg"), LEG);
            return new QUATEVIA.API.PP.SSR.CtrlCompSSR
            {
                Finess = "123456789", Period = 3, Year = "2024",
                RHSFile = Chemin("ssr.rhs"), RHAFile = Chemin("ssr.rha"), TraFile = Chemin("ssr.tra"),
                AnoFile = Chemin("ssr.ano"), SHAFile = Chemin("ssr.sha"), LegFile = Chemin("ssr.leg"),
                LegDefFile = Chemin("ssr.legdef"), sNomLogG = Chemin("general.log"), sNomLogD = Chemin("detail.log")
            };
        }

        /// <summary>
        /// The detailed log's codes, merged by "stay;RHS".
        /// </summary>
        public Dictionary<string, List<string>> Codes()
        {
            var d = new Dictionary<string, List<string>>();
            foreach (var l in File.ReadAllLines(Chemin("detail.log")))
            {
                var p = l.Split('\t');
                var cle = p[0].Split(';');
                string sCle = cle[3].Trim() + ";" + cle[4].Split(',')[0];
                if (!d.ContainsKey(sCle)) d[sCle] = new List<string>();
                d[sCle].AddRange(p[1].Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            return d;
        }

        public Dictionary<string, List<string>> Executer(Action<QUATEVIA.API.PP.SSR.CtrlCompSSR> reglage = null)
        {
            var c = Controle();
            reglage?.Invoke(c);
            c.Traitement();
            return Codes();
        }

        public void Dispose()
        {
            Directory.Delete(sDossier, true);
        }
    }
}

/*
 * Checks the library's parts one at a time, without a full run. The log writer gets a hand-built
 * error and alert list, and the fixed-width parsers get lines that Jeu.Ligne lays out. The
 * remaining cases check the presence-day conversions both ways, Utils' date, period, conversion
 * and draw helpers, field equality of errors, the GENRHA code lists and the two external library
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CtrlCompSSR.COMMUN;
using CtrlCompSSR.DOMAINE;
using QUATEVIA.API.PP.COMMUN;
using QUATEVIA.API.PP.SSR;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using Xunit;

namespace CtrlCompSSR.Tests
{
    /// <summary>
    /// The library's other public parts: the logs, the parsers, Utils, the error list, the code
    /// catalogue and the external libraries.
    /// </summary>
    public class PartiesTests
    {
        static ErreurSSR Err(string sSej, int iRhs, string sCode)
        {
            // The RHA sequence is six zeros followed by the stay number, e.g. "0000001" for stay
            // "1".
            return new ErreurSSR { sNumSej = sSej, iNumSeqRHS = iRhs, sNumSeqRHA = "000000" + sSej, sCode_Err = sCode };
        }

        [Fact]
        public void GenereLog_SectionsComptesEtLignesDetaillees()
        {
            using var j = new Jeu();
            // The alert is also added to the error list, so R803 appears in both lists.
            var alerte = Err("2", 2, "R803");
            var erreurs = new List<ErreurSSR> { Err("1", 1, "S601"), Err("1", 1, "S600"), Err("2", 1, "R801"), Err("2", 1, "R802"), alerte, Err("3", 1, "A900") };
            new Log
            {
                sFiness = "123456789", sAnnee = "2024", iPeriode = 3,
                sNomLogGeneral = j.Chemin("g.log"), sNomLogDetaile = j.Chemin("d.log"),
                OLstErr = erreurs, OLstAlerte = new List<ErreurSSR> { alerte }
            }.GenereLog();

            var general = File.ReadAllLines(j.Chemin("g.log"));
            // S600 and S601 give err=1;nb=2. R801, R802 and R803, with R803 also an alert, give
            // err=200;nb=2 and alerte=200;nb=1. A900 gives err=300;nb=1.
            foreach (var l in new[] { "err=1;nb=2", "erreur=Séjours refusés (RHS)", "err=200;nb=2", "alerte=200;nb=1", "err=300;nb=1", "alerte=300;nb=0" })
                Assert.Contains(l, general);
            // The stay number is right-aligned on seven characters, each line's codes are sorted
            // (S600 before S601, though given in reverse), and the alert R803 keeps its own RHS 2
            // line.
            Assert.Equal(new[]
            {
                "123456789;03;2024;      1;1,2\tS600,S601,",
                "123456789;03;2024;      2;1,2\tR801,R802,",
                "123456789;03;2024;      2;2,1\tR803,",
                "123456789;03;2024;      3;1,1\tA900,"
            }, File.ReadAllLines(j.Chemin("d.log")));
        }

        [Fact]
        public void Parse_TRA_ANO_RHA_SHA()
        {
            var tra = InfosTRA.Parse(Jeu.Ligne(53, (0, "0000012"), (7, "   4567"), (14, "002"), (17, "ADM9"), (43, "0000000042")));
            // The stay field "   4567" is trimmed, iNumRHA is the RHA sequence as a number (12),
            // and iNumLigne is read from the last field (42).
            Assert.Equal(("0000012", "4567", 2, "ADM9", 42L, 12), (tra.sNumSeqRHA, tra.sNumSej, tra.iNumSeqRHS, tra.sNumAdmin, tra.iNumLigne, tra.iNumRHA));
            // A blank line-number field gives 9999999999.
            Assert.Equal(9999999999L, InfosTRA.Parse(Jeu.Ligne(53, (0, "0000012"))).iNumLigne);
            // A line shorter than the layout throws ArgumentOutOfRangeException instead of
            // returning an empty record.
            Assert.Throws<ArgumentOutOfRangeException>(() => InfosTRA.Parse("0000012"));

            var ano = InfosANO.Parse(Jeu.Ligne(59, (21, "0102"), (30, Jeu.PATIENT), (52, "0000012")));
            // The four-character field "0102" splits into four one-character return codes, one per
            // check.
            Assert.Equal((Jeu.PATIENT, "0", "1", "0", "2", "0000012"), (ano.sNumANO, ano.sCR_SS, ano.sCR_DateN, ano.sCR_Sexe, ano.sCR_NumAdmin, ano.sNumRHA));

            var rha = InfosRHA.Parse(Jeu.Ligne(108, (27, "0801A"), (32, "001"), (35, "00001"), (52, "0000012"), (59, "003"), (101, "1000001")));
            // The CMC is the first two characters of "0801A".
            Assert.Equal(("0000012", "003", "08", "0801A", "001", "00001"), (rha.sNumSeqRHA, rha.sNumSeqRhs, rha.sCMC, rha.sGMD, rha.sCodeRetour, rha.sIVA));
            // "1000001" reads as Monday and Sunday: position 0 is Monday and position 6 is Sunday.
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Sunday }, rha.lJoursPres);

            Assert.Equal("0000012", InfosSHA.Parse(Jeu.Ligne(42, (15, "0000012"))).sNumSeqRHA);
        }

        [Fact]
        public void Parse_RHS_DiagnosticsActesEtCompteurDeLignes()
        {
            // An act takes 29 characters: the code at 0, the intervening party at 16 and the count
            // at 19.
            string sActe = Jeu.Ligne(29, (0, "ABC+123"), (16, "21"), (19, "03"));
            // Positions 173 and 175 declare two diagnostics and one act, which are appended after
            // the 180 fixed characters; the stay exit "3x032024" does not parse.
            string sRhs = Jeu.Ligne(180, (25, "   4567"), (64, "04032024"), (72, "3x032024"), (80, "01011950"), (88, "2"), (94, "1"),
                (95, "05032024"), (103, "06"), (105, "15032024"), (113, "07"), (115, "10"), (117, "2024"), (121, "0110000"), (173, "02"), (175, "001"))
                + "DIAG0001DIAG0002" + sActe;

            InfosRHS.Init();
            var r = InfosRHS.Parse(sRhs);
            Assert.Equal(("4567", "2", "1", 10, "2024", "06", "07"), (r.sNumSej, r.sSexe, r.sTypeHospit, r.iNumSem, r.sAnneeSem, r.sMvtEnt, r.sMvtSor));
            Assert.Equal(new DateTime(2024, 3, 4), r.dDateEntSej);
            // The unreadable stay exit falls back to DATE_FIN_DEFAUT.
            Assert.Equal(Utils.DATE_FIN_DEFAUT, r.dDateSorSej);
            Assert.Equal((new DateTime(1950, 1, 1), new DateTime(2024, 3, 5), new DateTime(2024, 3, 15)), (r.dDateNaissance, r.dDateEntUm, r.dDateSorUm));
            Assert.Equal(new[] { DayOfWeek.Tuesday, DayOfWeek.Wednesday }, r.lJoursPres);
            var acte = Assert.Single(r.lCdArr);
            // sDblCodeEtIntervenant is the code followed by the intervening party: "ABC+123" +
            // "21".
            Assert.Equal(("ABC+123", "21", "ABC+12321", 3), (acte.sCode, acte.sCodeIntervenant, acte.sDblCodeEtIntervenant, acte.iNbReal));
            Assert.Equal(1, r.Ligne);

            // a line too short for its declared acts gives an empty record and keeps the counter
            Assert.Null(InfosRHS.Parse(sRhs.Substring(0, sRhs.Length - 1)).sNumSej);
            Assert.Equal(2, InfosRHS.Parse(sRhs).Ligne);
            // The line counter is static and shared by every Parse call, so Init must come before
            // counting; here it restarts at 1.
            InfosRHS.Init();
            Assert.Equal(1, InfosRHS.Parse(sRhs).Ligne);
        }

        [Fact]
        public void JoursDePresence_DansLesDeuxSens()
        {
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Sunday }, InfosRHS.ReturnJourneesPresList("1100001"));
            Assert.Empty(InfosRHS.ReturnJourneesPresList("0000000"));
            // Order and duplicates do not matter: Sunday given twice still sets a single '1' at
            // position 6.
            Assert.Equal("1000101", InfosRHS.ReturnJourPresString(new List<DayOfWeek> { DayOfWeek.Sunday, DayOfWeek.Friday, DayOfWeek.Monday, DayOfWeek.Sunday }));
        }

        [Fact]
        public void Utils_DatesPeriodesConversionsEtTirage()
        {
            // Dates are read as DDMMYYYY; an impossible date such as 31/02 and a null string both
            // give the supplied default.
            Assert.Equal(new DateTime(2024, 2, 29), Utils.Parse2DateTimeOrDefault("29022024", Utils.DATE_DEB_DEFAUT));
            Assert.Equal(Utils.DATE_DEB_DEFAUT, Utils.Parse2DateTimeOrDefault("31022023", Utils.DATE_DEB_DEFAUT));
            Assert.Equal(Utils.DATE_FIN_DEFAUT, Utils.Parse2DateTimeOrDefault(null, Utils.DATE_FIN_DEFAUT));

            // The period is a month and leap years are honoured; period 13 gives 31 December and
            // year 0 gives DATE_FIN_DEFAUT.
            Assert.Equal(new DateTime(2024, 2, 29), Utils.LastDayOfPeriod(2, 2024));
            Assert.Equal(new DateTime(2023, 2, 28), Utils.LastDayOfPeriod(2, 2023));
            Assert.Equal(new DateTime(2024, 4, 30), Utils.LastDayOfPeriod(4, 2024));
            Assert.Equal(new DateTime(2024, 1, 31), Utils.LastDayOfPeriod(1, 2024));
            Assert.Equal(new DateTime(2024, 12, 31), Utils.LastDayOfPeriod(13, 2024));
            Assert.Equal(Utils.DATE_FIN_DEFAUT, Utils.LastDayOfPeriod(2, 0));

            // An empty string or unparseable text returns the given default instead of throwing.
            Assert.Equal(12, Utils.SafeConvert<int>("12", 0));
            Assert.Equal(5, Utils.SafeConvert<int>("", 5));
            Assert.Equal(7, Utils.SafeConvert<int>("x", 7));

            // TAS(n, max) draws n distinct values in [0, max) and returns them sorted; when n
            // exceeds max it returns every value, e.g. TAS(5, 3) gives 0, 1, 2.
            var tirage = Utils.TAS(3, 10).ToList();
            Assert.Equal(3, tirage.Count);
            Assert.Equal(tirage.Distinct().OrderBy(x => x), tirage);
            Assert.All(tirage, x => Assert.InRange(x, 0, 9));
            Assert.Equal(new[] { 0, 1, 2 }, Utils.TAS(5, 3));
        }

        [Fact]
        public void ErreurSSR_EgaliteParChampsEtListeContains()
        {
            // Two separate instances with the same fields compare equal, so equality goes by field
            // values; a different RHS sequence breaks it.
            Assert.True(ErreurSSR.Equals(Err("1", 1, "R801"), Err("1", 1, "R801")));
            Assert.False(ErreurSSR.Equals(Err("1", 1, "R801"), Err("1", 2, "R801")));
            var l = new Liste { Err("1", 1, "R801") };
            // Liste.Contains finds a new but equal error, so it uses the same field equality.
            Assert.True(l.Contains(Err("1", 1, "R801")));
            Assert.False(l.Contains(Err("1", 1, "R802")));
        }

        [Fact]
        public void CodesGENRHA_ListesEtOrdreDuTotal()
        {
            Assert.Equal(new[] { "S600", "S601", "S602", "S603", "S604", "S605" }, GENRHACodesErreurs.OLstErrStab);
            Assert.Equal(new[] { "R800", "R801", "R802", "R803", "R804", "R805", "R806" }, GENRHACodesErreurs.OLstErrCohSej);
            Assert.Equal(new[] { "A900", "A901" }, GENRHACodesErreurs.OLstErrCohInter);
            // The total lists the A codes first, then the R codes, then the S codes.
            Assert.Equal(GENRHACodesErreurs.OLstErrCohInter.Concat(GENRHACodesErreurs.OLstErrCohSej).Concat(GENRHACodesErreurs.OLstErrStab), GENRHACodesErreurs.oLstTotErr);
            // Clearing the list read from OLstErrStab leaves the next read at six codes.
            GENRHACodesErreurs.OLstErrStab.Clear();
            Assert.Equal(6, GENRHACodesErreurs.OLstErrStab.Count);
        }

        [Fact]
        public void AppelDllExternes_GroupeurEtNumeroDeSemaine()
        {
            using var j = new Jeu();
            File.WriteAllText(j.Chemin("rha.txt"), "");
            // The grouper returns 0 for an existing empty input file and 1 for a missing one.
            Assert.Equal(0, commun.AppelDllExternes.goGenrha(j.Chemin("rha.txt"), j.Chemin("out"), "03", "2024", "1", "1", j.sDossier, j.sDossier));
            Assert.Equal(1, commun.AppelDllExternes.goGenrha(j.Chemin("absent.txt"), j.Chemin("out"), "03", "2024", "1", "1", j.sDossier, j.sDossier));
            // The week number is read from a D/M/YYYY date and returned as year*100+week. 1
            // January 2021 falls in week 53 of 2020, giving 202053, and an impossible date gives
            // 0.
            Assert.Equal(202410, commun.AppelDllExternes.CalculNumSem("4/3/2024"));
            Assert.Equal(202053, commun.AppelDllExternes.CalculNumSem("1/1/2021"));
            Assert.Equal(0, commun.AppelDllExternes.CalculNumSem("31/2/2023"));
        }
    }
}

/*
 * Runs the control end to end, as a host does, on files that Jeu builds from stays described as
 * weeks of presence days. Each test runs Traitement and reads the detailed log back as codes keyed
 * "stay;RHS sequence", which CodesCS and Nb narrow. The cases cover the written files, a second
 * run after Dispose, missing weeks, shared presence days, unit entry and exit against the week,
 * exclusions, incompatible stays, code 2038 and the error messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CtrlCompSSR.Tests
{
    /// <summary>
    /// The control run through Traitement(), as a host calls it, and the rules it rests on.
    /// </summary>
    public class ControleTests
    {
        // unit entry on Monday of week 10 and unit exit on Sunday of week 13, 2024
        const string E = "04032024", S = "31032024";

        static List<string> CodesCS(Dictionary<string, List<string>> d, string sCle)
        {
            // Keeps only the codes starting with CS and sorts them, so assertions do not depend on
            // log order; a key with no detail line gives an empty list.
            return d.TryGetValue(sCle, out var l) ? l.Where(c => c.StartsWith("CS")).OrderBy(c => c).ToList() : new List<string>();
        }

        static int Nb(Dictionary<string, List<string>> d, string sCle, string sCode)
        {
            // Counts exact matches, so a code written twice on one key counts 2; a missing key
            // gives 0.
            return d.TryGetValue(sCle, out var l) ? l.Count(c => c == sCode) : 0;
        }

        [Fact]
        public void Traitement_EcritLesLogsLeLegdefEtLeSha()
        {
            using var j = new Jeu();
            // Stay 1000001 has two RHS, in weeks 10 and 11, and stay 1000002 has one; the LEG line
            // puts R801 and S600 on RHA 1000001, RHS 1.
            j.Sejour("1000001", "1", (E, S, 10, "1111100"), (E, S, 11, "1111100"));
            j.Sejour("1000002", "1", (E, S, 12, "1110000"));
            j.Leg("1000001", 1, "R801", "S600");
            j.Executer();

            var general = File.ReadAllLines(j.Chemin("general.log"));
            // The S600 and R801 from the LEG line give one count each under err=1 and err=200, and
            // nothing under err=300.
            Assert.Contains("err=1;nb=1", general);
            Assert.Contains("err=200;nb=1", general);
            Assert.Contains("err=300;nb=0", general);
            // One detail line per stay and RHS: the number after the comma counts that line's
            // codes, e.g. 3 for 2154, R801 and S600, which are sorted.
            Assert.Equal(new[]
            {
                "123456789;03;2024;1000001;1,3\t2154,R801,S600,",
                "123456789;03;2024;1000001;2,1\t2154,",
                "123456789;03;2024;1000002;1,1\t2154,"
            }, File.ReadAllLines(j.Chemin("detail.log")));
            // The legdef lines carry the same key fields and codes run together, without
            // separators.
            Assert.Equal(new[]
            {
                "1234567890320241000001000013" + "2154R801S600",
                "1234567890320241000001000021" + "2154",
                "1234567890320241000002000011" + "2154"
            }, File.ReadAllLines(j.Chemin("ssr.legdef")));
            // Each SHA line is extended with fields computed by the run; 00010 matches stay 1's 5
            // plus 5 presence days, and 00003 matches stay 2's three days.
            Assert.Equal(new[]
            {
                j.SHA[0] + "00001" + "00001" + "00010" + "08" + "00010" + "0801A",
                j.SHA[1] + "00001" + "00001" + "00003" + "08" + "00003" + "0801A"
            }, File.ReadAllLines(j.Chemin("ssr.sha")));
            // No ssr.sha.bak copy may remain in the folder after the run.
            Assert.False(File.Exists(j.Chemin("ssr.sha.bak")));
        }

        [Fact]
        public void Dispose_PuisTraitement_RelitLesFichiers()
        {
            using var j = new Jeu();
            j.Sejour("1000001", "1", (E, S, 10, "1111100"));
            j.Leg("1000001", 1, "S600");
            // Reusing one control after Dispose must reload the inputs, so the second run's logs
            // equal those of a single run, with S600 written once.
            var c = j.Controle();
            c.Traitement();
            c.Dispose();
            c.Traitement();

            Assert.Contains("err=1;nb=1", File.ReadAllLines(j.Chemin("general.log")));
            Assert.Equal(new[] { "123456789;03;2024;1000001;1,2\t2154,S600," }, File.ReadAllLines(j.Chemin("detail.log")));
        }

        [Fact]
        public void SemaineManquante_CS2049_SaufSemaineRepetee()
        {
            using var j = new Jeu();
            // Stay 1 skips week 11; stay 2 splits week 10 over two RHS, with no gap.
            j.Sejour("1", "1", (E, S, 10, "1111100"), (E, S, 12, "1111100"), (E, S, 13, "1111100"));
            j.Sejour("2", "1", (E, S, 10, "1100000"), (E, S, 10, "0011000"), (E, S, 11, "1111100"));
            var d = j.Executer();

            Assert.Empty(CodesCS(d, "1;1"));
            // CS2049 lands only on the RHS after the gap (week 12), and a repeated week raises
            // nothing.
            Assert.Equal(new[] { "CS2049" }, CodesCS(d, "1;2"));
            Assert.Empty(CodesCS(d, "1;3"));
            Assert.Empty(CodesCS(d, "2;1").Concat(CodesCS(d, "2;2")).Concat(CodesCS(d, "2;3")));
        }

        [Fact]
        public void JourDePresencePartage_CS3783_SurLesDeuxRHS_UneFoisParPaire()
        {
            using var j = new Jeu();
            // RHS 1 and RHS 2 both fall in week 10 and share Tuesday and Wednesday; RHS 3 is in
            // week 11.
            j.Sejour("1", "1", (E, S, 10, "1110000"), (E, S, 10, "0110000"), (E, S, 11, "0110000"));
            var d = j.Executer();

            // Two shared days still give CS3783 once on each RHS of the pair, and nothing on RHS
            // 3.
            Assert.Equal(new[] { "CS3783" }, CodesCS(d, "1;1"));
            Assert.Equal(new[] { "CS3783" }, CodesCS(d, "1;2"));
            Assert.Empty(CodesCS(d, "1;3"));
        }

        [Fact]
        public void EntreeEtSortieDeLUnite_ContreLaSemaine()
        {
            using var j = new Jeu();
            j.Sejour("1", "1", "P1", "A1", ("06032024", S, 10, "1111100"));   // présent avant l'entrée (mercredi)
            j.Sejour("2", "1", "P2", "A2", (E, "07032024", 10, "1111100"));   // présent après la sortie (jeudi)
            j.Sejour("3", "1", "P3", "A3", ("18032024", S, 10, "1111100"));   // semaine avant celle de l'entrée
            j.Sejour("4", "1", "P4", "A4", (E, "08032024", 13, "1111100"));   // semaine après celle de la sortie
            j.Sejour("5", "1", "P5", "A5", (E, S, 10, "1111111"));            // entrée un lundi, sortie un dimanche
            var d = j.Executer();

            // The four failures map to CS2099 (present before entry), CS2104 (present after exit),
            // CS2088 (entry week after the RHS week) and CS2089 (exit week before the RHS week).
            Assert.Equal(new[] { "CS2099" }, CodesCS(d, "1;1"));
            Assert.Equal(new[] { "CS2104" }, CodesCS(d, "2;1"));
            Assert.Equal(new[] { "CS2088" }, CodesCS(d, "3;1"));
            Assert.Equal(new[] { "CS2089" }, CodesCS(d, "4;1"));
            Assert.Empty(CodesCS(d, "5;1"));
        }

        [Fact]
        public void Exclusions_ParSejourEtParNumeroAdministratif()
        {
            using var j = new Jeu();
            j.Sejour("1", "1", "P1", "A1", (E, S, 10, "1111100"), (E, S, 11, "1111100"));
            j.Sejour("2", "1", "P2", "A2", (E, S, 10, "1111100"));
            j.Sejour("3", "1", "P3", "A3", (E, S, 10, "1111100"));
            // Stay 1 is excluded by stay number and stay 2 by administrative number A2; stay 3
            // stays in.
            var d = j.Executer(c => { c.LstExclusSej.Add("1"); c.LstExclusAdmin.Add("A2"); });

            // 2278 is written once on each RHS of an excluded stay, so it appears on both RHS of
            // stay 1.
            Assert.Equal(1, Nb(d, "1;1", "2278"));
            Assert.Equal(1, Nb(d, "1;2", "2278"));
            Assert.Equal(1, Nb(d, "2;1", "2278"));
            Assert.Equal(0, Nb(d, "3;1", "2278"));
        }

        [Fact]
        public void SejoursIncompatibles_2606Et2610()
        {
            using var j = new Jeu();
            // patient P : deux temps complet qui se chevauchent, un temps partiel présent le
            // lundi avec le premier, un séjour de deux RHS qui n'entre pas dans ces contrôles
            j.Sejour("1", "1", "P", "A1", ("25032024", S, 13, "1111100"));
            j.Sejour("2", "1", "P", "A2", ("27032024", "29032024", 13, "0011100"));
            j.Sejour("3", "2", "P", "A3", ("25032024", S, 13, "1000000"));
            // Stay 7 has two RHS, which keeps it out of these checks.
            j.Sejour("7", "1", "P", "A7", ("18032024", S, 12, "1111100"), ("18032024", S, 13, "1100000"));
            // patient Q : deux temps partiel ; patient R : un autre patient
            j.Sejour("4", "2", "Q", "A4", ("25032024", S, 13, "1111100"));
            j.Sejour("5", "3", "Q", "A5", ("25032024", S, 13, "1111100"));
            j.Sejour("6", "1", "R", "A6", ("25032024", S, 13, "1111100"));
            var d = j.Executer();

            // d[s] throws on a missing key, so every key checked here must have a detail line.
            Func<string, string[]> inter = s => d[s].Where(c => c == "2606" || c == "2610").OrderBy(c => c).ToArray();
            // Stays 1 and 2 are both of type 1 and overlap from 27 to 29 March, which gives 2606;
            // stay 3 (type 2) is present on Monday 25 March with stay 1, which gives 2610.
            Assert.Equal(new[] { "2606", "2610" }, inter("1;1"));
            // Stay 2 starts on Wednesday 27 March, so it never shares stay 3's Monday and gets no
            // 2610.
            Assert.Equal(new[] { "2606" }, inter("2;1"));
            Assert.Equal(new[] { "2610" }, inter("3;1"));
            foreach (var s in new[] { "4;1", "5;1", "6;1", "7;1", "7;2" })
                Assert.Empty(inter(s));
        }

        [Fact]
        public void TousLesJoursPresents_Alerte2038_DesSejoursMultiRHS()
        {
            using var j = new Jeu();
            j.Sejour("1", "1", "P1", "A1", (E, S, 10, "1111111"), (E, S, 11, "1111100"));
            j.Sejour("2", "1", "P2", "A2", (E, S, 10, "1111111"));
            var d = j.Executer();

            // 2038 appears only on the all-seven-days RHS of a multi-RHS stay; the same week in a
            // one-RHS stay (stay 2) raises nothing.
            Assert.Equal(1, Nb(d, "1;1", "2038"));
            Assert.Equal(0, Nb(d, "1;2", "2038"));
            Assert.Equal(0, Nb(d, "2;1", "2038"));
        }

        [Fact]
        public void Erreurs_MessageEtLogsEcrits()
        {
            // fichier d'entrée absent
            using (var j = new Jeu())
            {
                j.Sejour("1", "1", (E, S, 10, "1111100"));
                var c = j.Controle();
                // The RHS file is removed after Controle writes it, so only the existence check
                // fails.
                File.Delete(c.RHSFile);
                var ex = Assert.Throws<Exception>(() => c.Traitement());
                Assert.Contains("Problème à la vérification de l'existance des fichiers d'entrée.", ex.Message);
                Assert.Contains("Le fichier des RHS n'existe pas", ex.Message);
                // Both logs are written even when Traitement throws.
                Assert.True(File.Exists(c.sNomLogG) && File.Exists(c.sNomLogD));
            }
            // ligne illisible, et ligne LEG dont aucun TRA n'a le numéro RHA
            foreach (var bLeg in new[] { false, true })
            {
                using var j = new Jeu();
                j.Sejour("1", "1", (E, S, 10, "1111100"));
                if (bLeg)
                    j.Leg("0000099", 1, "R801");
                else
                    j.TRA.Add("0000002");
                var c = j.Controle();
                var ex = Assert.Throws<Exception>(() => c.Traitement());
                Assert.StartsWith("Problème au chargement des tables de références.", ex.Message);
                Assert.True(File.Exists(c.sNomLogG) && File.Exists(c.sNomLogD));
            }
        }
    }
}

/*
 * Runs the control on one folder from the command line, pointing it at fixed-named ssr.* inputs
 * and writing the logs and the legdef file into the same folder, then prints those three outputs.
 */
using System;
using System.IO;

/// <summary>
/// Exemple : contrôle des fichiers ssr.* d'un dossier.
/// dotnet run --project example -- DOSSIER FINESS PERIODE ANNEE [SEJOUR ...]
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage : DOSSIER FINESS PERIODE ANNEE [SEJOUR ...]");
            // Exit code 2 means too few arguments, 1 means the run threw, and 0 means the run
            // succeeded.
            return 2;
        }
        string sDossier = args[0];
        // int.Parse on the period runs outside the try block, so a non-numeric period ends with a
        // FormatException rather than exit code 1.
        var oCtrl = new QUATEVIA.API.PP.SSR.CtrlCompSSR
        {
            Finess = args[1],
            Period = int.Parse(args[2]),
            Year = args[3],
            RHSFile = Path.Combine(sDossier, "ssr.rhs"),
            RHAFile = Path.Combine(sDossier, "ssr.rha"),
            TraFile = Path.Combine(sDossier, "ssr.tra"),
            AnoFile = Path.Combine(sDossier, "ssr.ano"),
            SHAFile = Path.Combine(sDossier, "ssr.sha"),
            LegFile = Path.Combine(sDossier, "ssr.leg"),
            LegDefFile = Path.Combine(sDossier, "ssr.legdef"),
            sNomLogG = Path.Combine(sDossier, "general.log"),
            sNomLogD = Path.Combine(sDossier, "detail.log")
        };
        // Every argument from the fifth on is a stay number added to the exclusion list before the
        // run starts.
        for (int i = 4; i < args.Length; i++)
            oCtrl.LstExclusSej.Add(args[i]);

        try
        {
            oCtrl.Traitement();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }

        // These files are read only after Traitement returns without throwing.
        foreach (string sFichier in new[] { oCtrl.sNomLogG, oCtrl.sNomLogD, oCtrl.LegDefFile })
        {
            Console.WriteLine("===== " + sFichier);
            Console.Write(File.ReadAllText(sFichier));
        }
        return 0;
    }
}

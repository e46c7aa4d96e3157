using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using CtrlCompSSR.COMMUN;

using System.Resources;

namespace QUATEVIA.API.PP.SSR
{
    public partial class CtrlCompSSR
    {
        #region Constructeurs

        /// <summary>
        /// Consructeur par défaut
        /// </summary>
        public CtrlCompSSR()
        {
            _finess = String.Empty;
            _year = String.Empty;
            _rhsfile = String.Empty;
            _rhafile = String.Empty;
            _trafile = String.Empty;
            _anofile = String.Empty;
            _shafile = String.Empty;
            _leg_file = String.Empty;
            _legDef_file = String.Empty;
        }
        #endregion Constructeurs

        #region Propriétés
        /// <summary>
        /// Finess géographique
        /// </summary>
        public string Finess
        {
            get { return _finess; }
            set { _finess = value; }
        }

        /// <summary>
        /// Période du fichier en cours de validation
        /// </summary>
        public int Period
        {
            get { return _period; }
            set { _period = value; }
        }

        /// <summary>
        /// Année du fichier en cours de validation
        /// </summary>
        public string Year
        {
            get { return _year; }
            set { _year = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier RHS
        /// </summary>
        public string RHSFile
        {
            get { return _rhsfile; }
            set { _rhsfile = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier RHA
        /// </summary>
        public string RHAFile
        {
            get { return _rhafile; }
            set { _rhafile = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier TRA
        /// </summary>
        public string TraFile
        {
            get { return _trafile; }
            set { _trafile = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier ANO
        /// </summary>
        public string AnoFile
        {
            get { return _anofile; }
            set { _anofile = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier SHA
        /// </summary>
        public string SHAFile
        {
            get { return _shafile; }
            set { _shafile = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier LEG
        /// </summary>
        public string LegFile
        {
            get { return _leg_file; }
            set { _leg_file = value; }
        }

        /// <summary>
        /// Chemin d'accès au fichier LEGDEF
        /// </summary>
        public string LegDefFile
        {
            get { return _legDef_file; }
            set { _legDef_file = value; }
        }

        /// <summary>
        /// Exclusions administratives par source
        /// </summary>
        public ArrayList LstExclusAdmin
        {
            get
            {
                // The list is created on first read, so the getter never returns null unless the
                // setter was given null and no read has happened since.
                if (_lstexclusadmin == null)
                    _lstexclusadmin = new ArrayList();
                return _lstexclusadmin;
            }
            set
            {
                _lstexclusadmin = value;
            }
        }

        /// <summary>
        /// Exclusions par source limitées aux séjours
        /// </summary>
        public ArrayList LstExclusSej
        {
            get
            {
                if (_lstexclussej == null)
                    _lstexclussej = new ArrayList();
                return _lstexclussej;
            }
            set
            {
                _lstexclussej = value;
            }
        }

        public string sNomLogG
        {
            get { return _sNomLogG; }
            set { _sNomLogG = value; }
        }
        public string sNomLogD
        {
            get { return _sNomLogD; }
            set { _sNomLogD = value; }
        }

        #endregion Propriétés

        #region Méthode privées

        /// <summary>
        /// Vérifie l'existance des fichiers en entrée
        /// </summary>
        private void verifierFichier()
        {
            try
            {
                // The checks run in a fixed order and stop at the first missing file; SHAFile and
                // LegDefFile are not checked.
                if (string.IsNullOrEmpty(RHSFile) || !File.Exists(RHSFile))
                    throw new FileNotFoundException("Le fichier des RHS n'existe pas :", RHSFile);
                if (string.IsNullOrEmpty(RHAFile) || !File.Exists(RHAFile))
                    throw new FileNotFoundException("Le fichier des RHA n'existe pas :", RHAFile);
                if (string.IsNullOrEmpty(TraFile) || !File.Exists(TraFile))
                    throw new FileNotFoundException("Le fichier des TRA n'existe pas :", TraFile);
                if (string.IsNullOrEmpty(LegFile) || !File.Exists(LegFile))
                    throw new FileNotFoundException("Le fichier des RHA n'existe pas :", LegFile);
                if (string.IsNullOrEmpty(AnoFile) || !File.Exists(AnoFile))
                    throw new FileNotFoundException("Le fichier des RHA n'existe pas :", AnoFile);
            }
            catch (Exception ex)
            {
                // Only ex.Message and ex.InnerException are kept, so the original exception and
                // its stack trace are lost, and a FileNotFoundException's FileName does not reach
                // the caller.
                throw new Exception("Problème à la vérification de l'existance des fichiers d'entrée." + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Validation faisant appel aux Tables de références.
        /// </summary>
        private void ChargerTablesReference()
        {
            try
            {
                // The header text is appended, not assigned, so every load adds one more block to
                // both logs.
                sNomLogD += "-------------------------------------------" + Environment.NewLine;
                sNomLogD += "FINESS : " + _finess + Environment.NewLine;
                sNomLogD += "ANNEE : " + _year + Environment.NewLine;
                sNomLogD += "PERIODE : " + _period.ToString() + Environment.NewLine;

                sNomLogG += "-------------------------------------------" + Environment.NewLine;
                sNomLogG += "FINESS : " + _finess + Environment.NewLine;
                sNomLogG += "ANNEE : " + _year + Environment.NewLine;
                sNomLogG += "PERIODE : " + _period.ToString() + Environment.NewLine;

                // Each table is loaded only while it is null, so calling again after a load reuses
                // the data already read. Dispose resets the tables so the next call reads the
                // files again.
                if (_TRA == null)
                {
                    // Charger les séjours d'un fichier TRA
                    var _lstInfosTRA = File.ReadAllLines(TraFile, Encoding.Default).Select(line =>
                    {
                        var liste = line.Split(';');
                        // 25 or more fields take the parse branch; any shorter line yields an
                        // empty InfosTRA, so a blank or truncated line still becomes one array
                        // entry instead of being dropped.
                        if (liste.Length >= 25 || liste.Length >= 42)
                        {
                            return new InfosTRA
                            {
                                Finess = liste[0].ToString(),
                                NumOGC = liste[1].ToString(),
                                NumFacture = liste[2].ToString(),
                                NumSej = liste[3].ToString(),
                                dtNaissance = DateTime.ParseExact(liste[4].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                                Sexe = liste[5].ToString(),
                                CP = liste[6].ToString(),
                                Commune = liste[7].ToString(),
                                iRecom = int.Parse(liste[8].ToString()),
                                iRecex = int.Parse(liste[9].ToString()),
                                iPlace = int.Parse(liste[10].ToString()),
                                dtEntree = DateTime.ParseExact(liste[14].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                                dtSortie = DateTime.ParseExact(liste[15].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                                iEtatFac = int.Parse(liste[16].ToString()),
                                iMotifSortie = int.Parse(liste[17].ToString()),
                                iFacturation = int.Parse(liste[18].ToString()),
                                iNbSeances = int.Parse(liste[19].ToString()),
                                Message = liste[23].ToString(),
                                Age = CalculAge(DateTime.ParseExact(liste[4].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture), DateTime.ParseExact(liste[14].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture)),
                                ETAPE = liste[20].ToString(),
                                DASRI = liste[21].ToString(),
                                NbJourAbs = int.Parse(liste[1].ToString())
                            };
                        }
                        else
                        {
                            return new InfosTRA();
                        }
                    });

                    // OfType only filters by type, and every lambda branch returns an InfosTRA, so
                    // _TRA holds one element per line of the file, empty records included.
                    _TRA = _lstInfosTRA.OfType<InfosTRA>().ToArray();
                }
                if (_ANO == null)
                {
                    // Charger les anomalies
                    var _lstANO = File.ReadAllLines(AnoFile, Encoding.Default).Select(line =>
                    {
                        var liste = line.Split(';');
                        // A line needs at least 7 fields, because field 6 is read as the
                        // modification date.
                        if (liste.Length > 6)
                        {
                            return new InfosANO
                            {
                                iAnomalie = int.Parse(liste[0].ToString()),
                                sChamp = liste[1].ToString().Trim().Trim(new System.Char[] { '=' }),
                                sChampIndex = liste[2].ToString(),
                                sValIndex = liste[3].ToString(),
                                sSource = liste[4].ToString(),
                                iValeur = liste[5].ToString().Trim().Trim(new System.Char[] { '=' }),
                                dtModif = DateTime.ParseExact(liste[6].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                            };
                        }
                        else
                        {
                            return new InfosANO();
                        }
                    });
                    _ANO = _lstANO.OfType<InfosANO>().ToArray();
                }
                if (_RHS == null)
                {
                    // This runs before any RHS record is built, on every load where _RHS is null.
                    InfosRHS.Init();
                    var _lstInfosRHS = File.ReadAllLines(RHSFile, Encoding.Default).Select(line =>
                    {
                        var liste = line.Split(';');
                        // Only lines of 90 or more fields are parsed; shorter ones become empty
                        // InfosRHS entries that keep a null NumSej.
                        if (liste.Length >= 90)
                        {
                            return new InfosRHS
                            {
                                NumSej = liste[0].ToString(),
                                NumRSS = int.Parse(liste[1].ToString()),
                                NumSeqRHS = int.Parse(liste[2].ToString()),
                                NumSeqAnnee = int.Parse(liste[3].ToString()),
                                NumFinesset = liste[4].ToString(),
                                DateActivite = DateTime.ParseExact(liste[5].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                                DateSortie = DateTime.ParseExact(liste[10].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                                ModeSortie = int.Parse(liste[11].ToString()),
                                DestSortie = int.Parse(liste[12].ToString()),
                                Place02 = int.Parse(liste[24].ToString()),
                                NumAutorisation = liste[29].ToString(),
                                Place19 = int.Parse(liste[31].ToString()),
                                Place24 = int.Parse(liste[33].ToString()),
                                Place26 = int.Parse(liste[34].ToString()),
                                Place27 = int.Parse(liste[35].ToString()),
                                Place28 = int.Parse(liste[36].ToString()),
                                DateNaissance = DateTime.ParseExact(liste[47].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture),
                                TypeActivite = int.Parse(liste[60].ToString()),
                                TypeOperation = int.Parse(liste[61].ToString()),

                                Pivot = int.Parse(liste[64].ToString()),
                                Sexe = int.Parse(liste[50].ToString()),
                                CPCommune = liste[48].ToString(),
                                DP = liste[68].ToString(),
                                DR = liste[69].ToString(),
                                Nb2000 = string.IsNullOrEmpty(liste[71].ToString()) ? 0 : int.Parse(liste[71].ToString()),
                                Age = CalculAge(DateTime.ParseExact(liste[47].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture), DateTime.ParseExact(liste[5].ToString(), @"yyyyMMdd", CultureInfo.InvariantCulture)),
                                ModeEntree = int.Parse(liste[7].ToString()),
                                ModeEntreeModalite = int.Parse(liste[52].ToString()),
                                SourceEntree = int.Parse(liste[8].ToString()),
                                ProvenancePatient = liste[75].ToString(),
                                StatutMedical = liste[26].ToString(),
                                NumDossier = liste[13].ToString(),
                                DPJ = liste[72].ToString(),
                                DixNv = int.Parse(liste[40].ToString()),
                                CdArrond = liste[67].ToString(),
                                Info36 = int.Parse(liste[73].ToString()),
                                Info37 = int.Parse(liste[78].ToString()),
                                Info38 = int.Parse(liste[79].ToString()),
                                DateEntree = liste[5].ToString(),
                            };
                        }
                        else
                        {
                            return new InfosRHS();
                        }
                    });

                    _RHS = _lstInfosRHS.OfType<InfosRHS>().ToArray();
                }

                // These lists read _RHS and _TRA, so they must be built after the files are
                // loaded. Each list is rebuilt only when it is null.
                if (_REF_INFOS_SEJ == null)
                    CreerListeSejReferences();
                if (_REF_INFOS_STAB == null)
                    CreerListeSejStabilite();
                if (_REF_INFOS_COH_SEJ == null)
                    CreerListeCoherenceSej();
                if (_REF_INFOS_COH_INTER == null)
                    CreerListeCoherenceInter();
                if (_REF_INFOS_CTRL_CDARR == null)
                    CreerListeCtrlCdArrond();

                // Building the error list recreates _ALERTES as an empty list, discarding any
                // earlier alerts. The check below covers the case where errors already exist but
                // alerts were cleared.
                if (_INFOS_ERR == null)
                {
                    _INFOS_ERR = new List<ErreurSSR>();
                    CreerListeErreur();
                    _ALERTES = new List<ErreurSSR>();
                }
                if (_ALERTES == null)
                    _ALERTES = new List<ErreurSSR>();
            }
            catch (Exception ex)
            {
                // Any parse error on any line aborts the whole load. The tables assigned before
                // the failure stay set and will not be reloaded on the next call.
                throw new Exception("Problème au chargement des tables de références." + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }


        #endregion Méthode privées

        #region public method

        /// <summary>
        /// Vide les tables de données
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Only the references are cleared; the file paths, Finess, Year, Period, the
                // exclusion lists and both logs are kept.
                _TRA = null;
                _ANO = null;
                _RHS = null;
                _REF_INFOS_SEJ = null;
                _REF_INFOS_STAB = null;
                _REF_INFOS_COH_SEJ = null;
                _REF_INFOS_COH_INTER = null;
                _REF_INFOS_CTRL_CDARR = null;
                _INFOS_ERR = null;
                _ALERTES = null;
            }
            catch (Exception ex)
            {
                throw new Exception("Dispose - CtrlCompSSR" + Environment.NewLine + "Problème au vidage des tables de données." + Environment.NewLine + ex.Message, ex.InnerException);
            }
        }

        #endregion public method

        /// <summary>
        /// Créer la liste d'objet RefInfosStabilite à partir des occurences RHS (non exhaustifs)
        /// </summary>
        private void CreerListeSejReferences()
        {
            var test = from o in _RHS
                       group o by o.NumSej into idCode
                       select new
                       {
                           sNumSej = idCode.Key,
                           iNumSemMax = idCode.Max(row => row.NumSeqRHS),
                           lSomTailleBlocDates = idCode.Sum(row => long.Parse(row.DateActivite.ToString("yyyyMMdd")) + long.Parse(row.NumDossier) + long.Parse(row.NumFinesset) + long.Parse(row.Place19.ToString()) + long.Parse(row.CdArrond) + long.Parse(row.TypeActivite.ToString()) + long.Parse(row.TypeOperation.ToString()))
                       };

            // These lists are filled and cleared at each stage but are never read afterwards;
            // _REF_INFOS_SEJ comes only from test3.
            var liste = new List<string>();
            foreach (var info in test)
            {
                liste.Add(info.sNumSej + ";" + info.iNumSemMax.ToString());
            }

            // The join keeps, for each stay, only the RHS rows whose sequence number equals that
            // stay's maximum. Two rows sharing the maximum sequence both come through, so one stay
            // can yield several entries.
            var test2 = from o1 in test
                        join o2 in _RHS on o1.sNumSej equals o2.NumSej
                        where o2.NumSeqRHS == o1.iNumSemMax
                        select new
                        {
                            sNumSej = o2.NumSej,
                            dtRHSEntree = o2.DateActivite,
                            dtRHSSortie = o2.DateSortie,
                            dtDefSortie = o2.DateSortie,
                            sCPCommune = o2.CPCommune,
                            sSexe = o2.Sexe.ToString(),
                            sFinessetP0 = o2.NumFinesset,
                            iNumSem = o2.NumSeqRHS,
                            SomTailleBlocDates = o1.lSomTailleBlocDates
                        };

            liste.Clear();
            foreach (var info in test2)
            {
                liste.Add(info.sNumSej + ";" + info.iNumSem.ToString());
            }

            // The inner join on TRA drops stays that have no TRA line, and multiplies entries when
            // a stay appears on several TRA lines. _REF_INFOS_SEJ therefore holds only stays
            // present in both files.
            var test3 = from o1 in test2
                        join o2 in _TRA on o1.sNumSej equals o2.NumSej
                        where o1.sNumSej == o2.NumSej
                        select new RefInfosStabilite
                        {
                            sNumSej = o1.sNumSej,
                            dtTRAEntree = o2.dtEntree,
                            dtTRASortie = o2.dtSortie,
                            sCPCommune = o1.sCPCommune,
                            sSexe = o1.sSexe,
                            sFinessetP0 = o1.sFinessetP0,
                            iNumSeqRHS = o1.iNumSem
                        };

            liste.Clear();
            foreach (var info in test3)
            {
                liste.Add(info.sNumSej + ";" + info.iNumSeqRHS.ToString());
            }

            // The queries are deferred, so the RHS grouping and both joins run here, and again at
            // each earlier foreach over the same query.
            _REF_INFOS_SEJ = test3.ToArray();
        }

        /// <summary>
        /// Créer la liste d'objet RefInfosStabilite à partir des occurences RHS (non exhaustifs)
        /// </summary>
        private void CreerListeSejStabilite()
        {
            // Every RHS row joined to every TRA row of the same stay: a stay with 3 RHS rows and 1
            // TRA line yields 3 entries. The where clause repeats the join condition and filters
            // nothing more. Postal code and sex come from TRA here.
            var test = from o2 in _RHS
                       join o1 in _TRA on o2.NumSej equals o1.NumSej
                       where o1.NumSej == o2.NumSej
                       select new RefInfosStabilite
                       {
                           sNumSej = o1.NumSej,
                           dtTRAEntree = o1.dtEntree,
                           dtTRASortie = o1.dtSortie,
                           sCPCommune = o1.CP,
                           sSexe = o1.Sexe,
                           sFinessetP0 = o2.NumFinesset,
                           iNumSeqRHS = o2.NumSeqRHS,
                           Place02 = o2.Place02,
                           DP = o2.DP,
                           DR = o2.DR,
                           Pivot = o2.Pivot,
                           YRHA_Mem = o2.YRHA,
                           YRHA_Sem = o2.YRHA
                       };

            _REF_INFOS_STAB = test.ToArray();
        }

        /// <summary>
        /// Créer la liste d'objet RefInfosCohSej à partir des occurences (non exhaustifs)
        /// </summary>
        private void CreerListeCoherenceSej()
        {
            // The join is the same as in CreerListeSejStabilite, with the same row multiplication
            // and missing-stay drop, but the result is typed RefInfosCohSej.
            var test = from o1 in _RHS
                       join o2 in _TRA on o1.NumSej equals o2.NumSej
                       where o1.NumSej == o2.NumSej
                       select new RefInfosCohSej
                       {
                           sNumSej = o1.NumSej,
                           dtTRAEntree = o2.dtEntree,
                           dtTRASortie = o2.dtSortie,
                           sCPCommune = o2.CP,
                           sSexe = o2.Sexe,
                           sFinessetP0 = o1.NumFinesset,
                           iNumSeqRHS = o1.NumSeqRHS,
                           Place02 = o1.Place02,
                           DP = o1.DP,
                           DR = o1.DR,
                           Pivot = o1.Pivot,
                           YRHA_Mem = o1.YRHA,
                           YRHA_Sem = o1.YRHA
                       };

            _REF_INFOS_COH_SEJ = test.ToArray();
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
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
                    throw new FileNotFoundException("Le fichier LEG n'existe pas :", LegFile);
                if (string.IsNullOrEmpty(AnoFile) || !File.Exists(AnoFile))
                    throw new FileNotFoundException("Le fichier ANO n'existe pas :", AnoFile);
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
                // Each table is loaded only while it is null, so calling again after a load reuses
                // the data already read. Dispose resets the tables so the next call reads the
                // files again.
                if (_TRA == null)
                {
                    // Charger les séjours d'un fichier TRA
                    var _lstInfosTRA = File.ReadAllLines(TraFile, Encoding.Default).Select(line => InfosTRA.Parse(line));

                    // One InfosTRA per line of the file; a line too short for its fields stops the
                    // load.
                    _TRA = _lstInfosTRA.OfType<InfosTRA>().ToArray();
                }
                if (_ANO == null)
                {
                    // Charger les anomalies
                    var _lstANO = File.ReadAllLines(AnoFile, Encoding.Default).Select(line => InfosANO.Parse(line));
                    _ANO = _lstANO.OfType<InfosANO>().ToArray();
                }
                if (_RHS == null)
                {
                    // This runs before any RHS record is built, on every load where _RHS is null.
                    InfosRHS.Init();
                    // A line too short for its declared acts gives an empty InfosRHS that keeps a
                    // null sNumSej and joins nothing.
                    var _lstInfosRHS = File.ReadAllLines(RHSFile, Encoding.Default).Select(line => InfosRHS.Parse(line));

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
                    CreerRefInfosCohInter();
                if (_REF_INFOS_CTRL_CDARR == null)
                    CreerRefInfosCtrlCdArr();

                // Building the error list recreates _ALERTES as an empty list, discarding any
                // earlier alerts. The list is built while it is null or empty, so the LEG file is
                // read on the first run too. The check below covers the case where errors already
                // exist but alerts were cleared.
                if (_INFOS_ERR == null || _INFOS_ERR.Count == 0)
                {
                    _INFOS_ERR = new List<ErreurSSR>();
                    ConstituerErreursLegFile();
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
            var semMaxParSej = from o in _RHS
                       group o by o.sNumSej into idCode
                       select new
                       {
                           sNumSej = idCode.Key,
                           iNumSemMax = idCode.Max(row => row.iNumSem),
                           iNbRHS = idCode.Count()
                       };

            // These lists are filled and cleared at each stage but are never read afterwards;
            // _REF_INFOS_SEJ comes only from refSejours.
            var liste = new List<string>();
            foreach (var info in semMaxParSej)
            {
                liste.Add(info.sNumSej + ";" + info.iNumSemMax.ToString());
            }

            // The join keeps, for each stay, only the RHS rows whose week equals that stay's
            // highest week. Two rows sharing the highest week both come through, so one stay can
            // yield several entries.
            var rhsSemMax = from o1 in semMaxParSej
                        join o2 in _RHS on o1.sNumSej equals o2.sNumSej
                        where o2.iNumSem == o1.iNumSemMax
                        select new
                        {
                            sNumSej = o2.sNumSej,
                            dtRHSEntree = o2.dDateEntSej,
                            dtRHSSortie = o2.dDateSorSej,
                            dtNaissance = o2.dDateNaissance,
                            sTypeHosp = o2.sTypeHospit,
                            sSexe = o2.sSexe,
                            sAnnee = o2.sAnneeSem,
                            iNumSem = o2.iNumSem,
                            Ligne = o2.Ligne,
                            iNbRHS = o1.iNbRHS
                        };

            liste.Clear();
            foreach (var info in rhsSemMax)
            {
                liste.Add(info.sNumSej + ";" + info.iNumSem.ToString());
            }

            // The inner join on TRA, on the RHS line number, drops stays whose RHS has no TRA
            // line. _REF_INFOS_SEJ therefore holds only stays present in both files.
            var refSejours = from o1 in rhsSemMax
                        join o2 in _TRA on o1.Ligne equals o2.iNumLigne
                        where o1.sNumSej == o2.sNumSej
                        select new RefInfosStabilite
                        {
                            sNumSej = o1.sNumSej,
                            sNumSeqRHA = o2.sNumSeqRHA,
                            iNumSeqRHS = o2.iNumSeqRHS,
                            dDate_Ent_Sej = o1.dtRHSEntree,
                            dDate_Sor_Sej = o1.dtRHSSortie,
                            dDateNaiss = o1.dtNaissance,
                            sTypeHosp = o1.sTypeHosp,
                            sSexe = o1.sSexe,
                            sAnnee = o1.sAnnee,
                            iNbRHS = o1.iNbRHS
                        };

            liste.Clear();
            foreach (var info in refSejours)
            {
                liste.Add(info.sNumSej + ";" + info.iNumSeqRHS.ToString());
            }

            // The queries are deferred, so the RHS grouping and both joins run here, and again at
            // each earlier foreach over the same query.
            _REF_INFOS_SEJ = refSejours.ToArray();
        }

        /// <summary>
        /// Créer la liste d'objet RefInfosStabilite à partir des occurences RHS (non exhaustifs)
        /// </summary>
        private void CreerListeSejStabilite()
        {
            // Every RHS row joined to its TRA line by the RHS line number: one entry per RHS. An
            // RHS without a TRA line is dropped.
            var refStabilite = from o2 in _RHS
                       join o1 in _TRA on o2.Ligne equals o1.iNumLigne
                       select new RefInfosStabilite
                       {
                           sNumSej = o2.sNumSej,
                           sNumSeqRHA = o1.sNumSeqRHA,
                           iNumSeqRHS = o1.iNumSeqRHS,
                           dDate_Ent_Sej = o2.dDateEntSej,
                           dDate_Sor_Sej = o2.dDateSorSej,
                           dDateNaiss = o2.dDateNaissance,
                           sTypeHosp = o2.sTypeHospit,
                           sSexe = o2.sSexe,
                           sAnnee = o2.sAnneeSem
                       };

            _REF_INFOS_STAB = refStabilite.ToArray();
        }

        /// <summary>
        /// Créer la liste d'objet RefInfosCohSej à partir des occurences (non exhaustifs)
        /// </summary>
        private void CreerListeCoherenceSej()
        {
            // The join is the same as in CreerListeSejStabilite, one entry per RHS, but the result
            // is typed RefInfosCohSej.
            var refCoherence = from o1 in _RHS
                       join o2 in _TRA on o1.Ligne equals o2.iNumLigne
                       select new RefInfosCohSej
                       {
                           sNumSej = o1.sNumSej,
                           sNumSeqRHA = o2.sNumSeqRHA,
                           iNumSeqRHS = o2.iNumSeqRHS,
                           sNumAdmin = o2.sNumAdmin,
                           iNumSem = o1.iNumSem,
                           sAnnee = o1.sAnneeSem,
                           lJoursPres = o1.lJoursPres,
                           sTypHosp = o1.sTypeHospit,
                           sMvtEnt = o1.sMvtEnt,
                           sMvtSor = o1.sMvtSor,
                           dDate_Ent_UM = o1.dDateEntUm,
                           dDate_Sor_UM = o1.dDateSorUm,
                           dDate_Sor_Sej = o1.dDateSorSej,
                           iLigne = o1.Ligne
                       };

            _REF_INFOS_COH_SEJ = refCoherence.ToArray();
        }
    }
}

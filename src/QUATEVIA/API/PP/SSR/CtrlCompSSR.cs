/*
 * Declares the class's private state: identifying values, seven file-name strings, two ArrayLists,
 * two more strings, arrays of records and reference data, and two lists of ErreurSSR entries.
 */
using System.Collections;
using System.Collections.Generic;
using QUATEVIA.API.PP.SSR.CONTROLECOMP;
using CtrlCompSSR.COMMUN;
using System.ComponentModel.Design;

namespace QUATEVIA.API.PP.SSR
{
	public partial class CtrlCompSSR
	{
		#region ATTRIBUTS

		string _finess = "";
		int _period = 0;
		string _year = "0";

		string _rhsfile = "";
		string _rhafile = "";
		string _trafile = "";
		string _anofile = "";
		string _shafile = "";
		string _leg_file = "";
		string _legDef_file = "";

		ArrayList _lstexclusadmin = new ArrayList();
		ArrayList _lstexclussej = new ArrayList();

		string _sNomLogG = "";
		string _sNomLogD = "";

		/// <summary>
		/// These arrays, like the reference arrays below, start as null until assigned.
		/// </summary>
		InfosTRA[] _TRA;
		InfosANO[] _ANO;
		InfosRHS[] _RHS;

        // collections
        RefInfosStabilite[] _REF_INFOS_SEJ;
        RefInfosStabilite[] _REF_INFOS_STAB;
        RefInfosCohSej[] _REF_INFOS_COH_SEJ;
        RefInfosCohInter[] _REF_INFOS_COH_INTER;
        RefInfosCtrlCdArr[] _REF_INFOS_CTRL_CDARR;

		/// <summary>
		/// Both lists start empty rather than null, so entries can be added straight away.
		/// </summary>
		List<ErreurSSR> _INFOS_ERR = new List<ErreurSSR>();
        List<ErreurSSR> _ALERTES = new List<ErreurSSR>();

		#endregion
	}
}

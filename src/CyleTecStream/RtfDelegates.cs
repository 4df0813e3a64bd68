/*
 * Declares four void delegate signatures for callbacks taking keyword text, numeric parameters and
 * flags, an object grid, or sender and text values.
 */
namespace CyleTecStream;

public delegate void RTFActionsArrMethod (object[,] RTFActions);

public delegate void RtfActionMethod (string keyword,int param,bool hadParam);


public delegate void RTFMethod
			(
			string keyword,
			int numparm,
			bool hasparam,
			int param,
			int rtfClass
);

public delegate void ExpCaseType (
							object Sender,
							string inlineText,
							string dispText,
							bool Done
);

namespace CyleTecStream;

/// <summary>
/// Tells whether an item is a plain paragraph or a row or cell of a table.
/// </summary>
public enum EKPARTYPE {
	/// <summary>
	/// Paragraph or Row or Cell.
	/// </summary>
	PAR_Normal,
	/// <summary>
	/// The row in a table.
	/// </summary>
	PAR_Row,
	/// <summary>
	/// The cell in a table.
	/// </summary>
	PAR_Cell
}

public enum EKRowAlign {
	/// <summary>
	/// Left alignment
	/// </summary>
	ra_Left,
	/// <summary>
	/// Center alignment
	/// </summary>
	ra_Center,
	/// <summary>
	/// Right alignment
	/// </summary>
	ra_Right
}

public enum EKCellAlign {
	/// <summary>
	/// Left alignment.
	/// </summary>
	ca_Left,
	/// <summary>
	/// Center alignment.
	/// </summary>
	ca_Center,
	/// <summary>
	/// Right alignment
	/// </summary>
	ca_Right
}

/// <summary>
/// Selects the unit a border width is given in: twips or density.
/// </summary>
public enum EkBorderWidthType {
	/// <summary>
	/// Twips.
	/// </summary>
	Twip,
	/// <summary>
	///Density.
	/// </summary>
	Density
}

using System;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>Asks whether to register the Excel add-in now only (No) or also at every start (Yes).</summary>
	public class AddinRegisterWin : Form
	{
		public AddinRegisterWin()
		{
			throw new NotImplementedException();
		}

		public bool ExcelAddinAutoRegister { get; set; }
	}
}

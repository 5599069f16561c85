using System;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>The machine's and the process's memory.</summary>
	public class MachineState : Form
	{
		public MachineState()
		{
			throw new NotImplementedException();
		}
	}
}

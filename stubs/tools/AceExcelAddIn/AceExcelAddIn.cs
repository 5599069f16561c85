// Plain stand-in for the client's Excel add-in (AceExcelAddIn.dll): Excel is not on this machine, so the
// add-in only has to exist for the client to install it and have it registered (adxregistrator.exe).
namespace AceExcelAddIn
{
	/// <summary>What Excel would load: the add-in's name as Excel shows it.</summary>
	public class AddinModule
	{
		public string FriendlyName { get { return "מגמה 20/20"; } }
	}
}

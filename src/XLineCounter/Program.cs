/*
 * Starts the Windows Forms application on an STA thread and shows the analysis window until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace XLineCounter
{
	static class Program
	{
		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new frmAnalyse());
		}
	}
}

/*
 * Starts the Windows Forms message loop with an ExtractForm as its main window.
 */
using System;
using System.Windows.Forms;

namespace FreeRarExtractor
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.Run(new ExtractForm());
		}
	}
}

/*
 * Runs the schedule setup only when the first command-line argument is "set" in any letter case; a
 * missing, blank or different argument makes the program exit without doing anything.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;

namespace SmartShareSetSchedule
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{

			String szCommandLine = "";
			String[] args = Environment.GetCommandLineArgs();
			if (args.Count() > 1)
			{
				if (!String.IsNullOrWhiteSpace(args[1])) 
				{
					szCommandLine = args[1]; 
				}

				if(szCommandLine.ToLowerInvariant() == "set")
				{
					clsSetSchedule _clsSetSchedule = new clsSetSchedule();
					_clsSetSchedule.SetSchedule();
				}
			}


		}
	}
}

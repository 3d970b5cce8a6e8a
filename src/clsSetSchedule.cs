/*
 * Fills placeholders in a task template XML stored in the startup folder and writes the result to
 * a temporary file. It then has schtasks delete and recreate the task named SmartShare from that
 * file, and removes the file afterwards. GetSchedule checks whether that task exists by querying
 * it into another temporary file. Both methods run schtasks through a hidden cmd.exe and wait for
 * each command to finish.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;

namespace SmartShareSetSchedule
{
	class clsSetSchedule
	{
		public Boolean SetSchedule()
		{
			DateTime _dtToday = DateTime.Now;
			String txtFileLines, szXData;
			Process _Process;

			if (File.Exists(Application.StartupPath + "\\SmartShare_Schedule.xml"))
			{
				try
				{
					// A leftover file from an earlier run is cleared first; resetting the
					// attributes lets Delete succeed on a read-only file.
					if (File.Exists(Application.StartupPath + "\\SmartShare_Schedule_Set.xml"))
					{
						File.SetAttributes(Application.StartupPath + "\\SmartShare_Schedule_Set.xml", FileAttributes.Normal);
						File.Delete(Application.StartupPath + "\\SmartShare_Schedule_Set.xml");
					}

					//Load file into memory
					txtFileLines = File.ReadAllText(Application.StartupPath + "\\SmartShare_Schedule.xml");

					szXData = "";

					// Each placeholder is replaced wherever it appears; a placeholder absent from
					// the template is simply skipped.
					if (txtFileLines.Contains("%%VERSION%%") == true)
					{
						// The schema version is 1.4 only when the reported OS version is exactly
						// 6.2, and 1.3 otherwise.
						if (OSW8() == true)
						{
							txtFileLines = txtFileLines.Replace("%%VERSION%%", "1.4");
						}
						else
						{
							txtFileLines = txtFileLines.Replace("%%VERSION%%", "1.3");
						}
					}
					if (txtFileLines.Contains("%%DATE%%") == true)
					{
						// The "s" format gives a local timestamp to whole seconds with no offset;
						// the appended seven zeros supply the fractional part.
						szXData = "<Date>" + _dtToday.ToString("s") + ".0000000</Date>";
						txtFileLines = txtFileLines.Replace("%%DATE%%", szXData);
					}
					if (txtFileLines.Contains("%%GROUPID%%") == true)
					{
						// This is the SID of the built-in local Administrators group.
						szXData = "<GroupId>S-1-5-32-544</GroupId>";
						txtFileLines = txtFileLines.Replace("%%GROUPID%%", szXData);
					}

					if (txtFileLines.Contains("%%COMMAND%%") == true)
					{
						// With a startup folder of C:\App\Bin, this yields
						// C:\App\SmartShareStart.exe, one level above the startup folder.
						szXData = "<Command>" + Directory.GetParent(Application.StartupPath) + "\\SmartShareStart.exe</Command>";
						txtFileLines = txtFileLines.Replace("%%COMMAND%%", szXData);
					}
			
					//Create XML file
					File.WriteAllText(Application.StartupPath + "\\SmartShare_Schedule_Set.xml", txtFileLines);

					// One Process object is reused for both commands. The task is deleted first,
					// so the create step starts from a clean name. A failure here, such as no
					// existing task, is ignored.
					_Process = new Process();
					try
					{

						_Process.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\cmd.exe";
						_Process.StartInfo.Arguments = "/c schtasks /Delete /TN SmartShare /F";
						_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						_Process.Start();
						_Process.WaitForExit();
					}
					catch (Exception) { }


					try
					{
						_Process.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\cmd.exe";
						_Process.StartInfo.Arguments = "/c schtasks /Create /TN SmartShare /XML \"" + Application.StartupPath + "\\SmartShare_Schedule_Set.xml\"";
						_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						_Process.Start();
						_Process.WaitForExit();
					}
					catch (Exception) { }
					// An exception thrown before this point, for example while writing the file,
					// skips the cleanup below and returns false.
					_Process.Dispose();



					if (File.Exists(Application.StartupPath + "\\SmartShare_Schedule_Set.xml"))
					{
						File.SetAttributes(Application.StartupPath + "\\SmartShare_Schedule_Set.xml", FileAttributes.Normal);
						File.Delete(Application.StartupPath + "\\SmartShare_Schedule_Set.xml");
					}

					// True only means the file steps completed; schtasks exit codes are never
					// read, so a failed create still returns true.
					return (true);
				}
				catch (Exception) { return (false); }
			}
			else { return (false); }
		}
		/// <summary>
		/// True when the query wrote the task into the redirected output file; cmd creates the file
		/// even when the query fails, and leaves it empty.
		/// </summary>
		public Boolean GetSchedule()
		{
			Boolean bResult;


			bResult = false;
			try
			{
				if (File.Exists(Application.StartupPath + "\\SmartShare_Schedule_Get.xml"))
				{
					File.SetAttributes(Application.StartupPath + "\\SmartShare_Schedule_Get.xml", FileAttributes.Normal);
					File.Delete(Application.StartupPath + "\\SmartShare_Schedule_Get.xml");
				}

				Process _Process = new Process();
				_Process.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\cmd.exe";
				// The redirection is performed by cmd, so the XML that the query prints is written
				// into this file.
				_Process.StartInfo.Arguments = "/c schtasks /Query /TN SmartShare /XML >\"" + Application.StartupPath + "\\SmartShare_Schedule_Get.xml\"";
				_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				_Process.Start();
				_Process.WaitForExit();

				if (File.Exists(Application.StartupPath + "\\SmartShare_Schedule_Get.xml") && new FileInfo(Application.StartupPath + "\\SmartShare_Schedule_Get.xml").Length > 0)
				{
					bResult = true;
				}

				if (File.Exists(Application.StartupPath + "\\SmartShare_Schedule_Get.xml"))
				{
					File.SetAttributes(Application.StartupPath + "\\SmartShare_Schedule_Get.xml", FileAttributes.Normal);
					File.Delete(Application.StartupPath + "\\SmartShare_Schedule_Get.xml");
				}
			}
			catch (Exception) { }

			return bResult;
		}

		/// <summary>
		/// Both numbers must match exactly; any other major or minor version, earlier or later,
		/// gives false.
		/// </summary>
		private Boolean OSW8()
		{
			if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2)
			{
				return (true);
			}
			return (false);
		}
	}
}

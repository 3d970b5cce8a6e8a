/*
 * Runs the built program under mono with one argument, then checks the task file left in a
 * temporary folder named by SCHTASKS_STORE. xUnit creates a new instance for each test, so each
 * test gets its own store folder, and a task written by one test is never seen by another.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SmartShareSetSchedule.Tests
{
	/// <summary>
	/// Runs the program as a user does, with the stand-ins for cmd.exe and schtasks, and reads the
	/// task that the stand-in stored. The tests share the exe's folder, so they stay in one class and
	/// do not run in parallel.
	/// </summary>
	public class ScheduleTests
	{
		static readonly String szExeFolder = Path.GetDirectoryName(typeof(clsSetSchedule).Assembly.Location);
		/// <summary>
		/// The folder does not exist at first; a test creates it, or the program does when it
		/// registers a task.
		/// </summary>
		readonly String szStore = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		void Run(String szFolder, params String[] args)
		{
			ProcessStartInfo _StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(szFolder, "SmartShareSetSchedule.exe") + "\" " + String.Join(" ", args));
			_StartInfo.UseShellExecute = false;
			// The stand-ins' output would mix with the test runner's messages on standard output.
			_StartInfo.RedirectStandardOutput = true;
			// Lets mono accept the program's Windows-style paths, with backslashes and any letter
			// case.
			_StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			_StartInfo.EnvironmentVariables["SCHTASKS_STORE"] = szStore;
			using (Process _Process = Process.Start(_StartInfo))
			{
				// Reading all output before waiting keeps a full pipe from blocking the child and
				// hanging the test.
				_Process.StandardOutput.ReadToEnd();
				_Process.WaitForExit();
				Assert.Equal(0, _Process.ExitCode);
			}
		}

		String StoredTask()
		{
			String szTask = Path.Combine(szStore, "SmartShare");
			return (File.Exists(szTask) ? File.ReadAllText(szTask) : null);
		}

		[Fact]
		public void SetRegistersTheFilledTemplate()
		{
			Run(szExeFolder, "set");

			Version _Version = Environment.OSVersion.Version;
			String szTask = StoredTask();
			// The stored template declares version 1.4 on OS version 6.2 and 1.3 on every other.
			Assert.Contains("version=\"" + (_Version.Major == 6 && _Version.Minor == 2 ? "1.4" : "1.3") + "\"", szTask);
			Assert.Matches(@"<Date>\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.0000000</Date>", szTask);
			Assert.Contains("<GroupId>S-1-5-32-544</GroupId>", szTask);
			Assert.Contains("<Command>" + Directory.GetParent(szExeFolder) + "\\SmartShareStart.exe</Command>", szTask);
			// No %% placeholder may be left unfilled.
			Assert.DoesNotContain("%%", szTask);
			// The temporary XML file must be deleted after the task is registered.
			Assert.False(File.Exists(Path.Combine(szExeFolder, "SmartShare_Schedule_Set.xml")));
		}

		[Fact]
		public void SetInCapitalsReplacesAnExistingTask()
		{
			Directory.CreateDirectory(szStore);
			// The task is seeded with other content, so the check below only passes if "SET"
			// overwrote it.
			File.WriteAllText(Path.Combine(szStore, "SmartShare"), "old");

			Run(szExeFolder, "SET");

			Assert.Contains("<GroupId>S-1-5-32-544</GroupId>", StoredTask());
		}

		[Fact]
		public void NoArgumentOrAnotherRegistersNothing()
		{
			Run(szExeFolder);
			Run(szExeFolder, "get");

			Assert.Null(StoredTask());
		}

		[Fact]
		public void SetWithoutTemplateRegistersNothing()
		{
			String szFolder = Path.Combine(szStore, "bin");
			Directory.CreateDirectory(szFolder);
			// Only the exe is copied, with no template beside it, so "set" still exits with 0 but
			// stores nothing.
			File.Copy(Path.Combine(szExeFolder, "SmartShareSetSchedule.exe"), Path.Combine(szFolder, "SmartShareSetSchedule.exe"));

			Run(szFolder, "set");

			Assert.Null(StoredTask());
		}

		[Fact]
		public void GetScheduleTellsWhetherTheTaskExists()
		{
			// Set in this process so that the query run by GetSchedule reads the same store.
			Environment.SetEnvironmentVariable("SCHTASKS_STORE", szStore);
			clsSetSchedule _clsSetSchedule = new clsSetSchedule();

			Assert.False(_clsSetSchedule.GetSchedule());
			Run(szExeFolder, "set");
			Assert.True(_clsSetSchedule.GetSchedule());
		}
	}
}

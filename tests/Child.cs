using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;

namespace CSFSLaunch2.Tests
{
	/// <summary>
	/// Runs each test's body in a process of its own, started from the test's build folder as the
	/// program is started from its own: Application.ExecutablePath then has Airports\ beside it,
	/// and the registry, My Documents and ApplicationData are a folder of the test's own.
	/// </summary>
	public static class Child
	{
		public static readonly string Dir = Environment.GetEnvironmentVariable("FSLAUNCH_TEST_DIR");
		public static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs");

		public static int Main(string[] args)
		{
			// A test may take Console.Out for itself.
			TextWriter output = Console.Out;
			try
			{
				typeof(JobTests).GetMethod(args[0]).Invoke(new JobTests(), null);
				return 0;
			}
			catch (Exception e)
			{
				output.WriteLine(e.InnerException ?? e);
				return 1;
			}
		}

		/// <summary>
		/// In the test runner: runs the calling test in a child process and returns true once it
		/// passed there. In the child: returns false, and the test's body runs.
		/// </summary>
		public static bool Run([CallerMemberName] string test = null)
		{
			if (Dir != null)
				return false;
			string dir = Path.Combine(Path.GetTempPath(), "fslaunch-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "registry/LocalMachine/software"));
			Directory.CreateDirectory(Path.Combine(dir, "config/Microsoft/FS9"));
			Directory.CreateDirectory(Path.Combine(dir, "Flight Simulator Files"));
			File.Copy(Path.Combine(Stubs, "FS9/FS9.cfg"), Path.Combine(dir, "config/Microsoft/FS9/FS9.cfg"));
			File.Copy(Path.Combine(Stubs, "FS9/Seattle Cessna.flt"), Path.Combine(dir, "Flight Simulator Files/Seattle Cessna.flt"));

			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CSFSLaunch2.Tests.exe") + "\" " + test);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.EnvironmentVariables["FSLAUNCH_TEST_DIR"] = dir;
			start.EnvironmentVariables["HOME"] = dir;
			start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(dir, "config");
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			try
			{
				using (Process p = Process.Start(start))
				{
					Task<string> output = p.StandardOutput.ReadToEndAsync();
					if (!p.WaitForExit(120000))
						p.Kill();
					p.WaitForExit();
					Assert.True(p.ExitCode == 0, test + " failed in its process:\n" + output.Result);
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
			return true;
		}
	}
}

using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test body runs in a process of its own, as each start of the game does: the plug-in's statics and
	/// Harmony's patches last for the process. The body fails its test by throwing, and so does any exception
	/// that the stand-in engine reports.
	/// </summary>
	public static class Isolated
	{
		public static int Main(string[] args)
		{
			// Read once by the plug-in's type, before any body touches it.
			Application.productName = args[2];
			try
			{
				typeof(Isolated).Assembly.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, null);
				return 0;
			}
			catch (TargetInvocationException ex)
			{
				Console.Error.WriteLine(ex.InnerException);
				return 1;
			}
		}

		public static void Run(Action body, string productName = "StudioNEOV2", string location = null)
		{
			var startInfo = new ProcessStartInfo("mono", $"\"{location ?? typeof(Isolated).Assembly.Location}\" {body.Method.DeclaringType.FullName} {body.Method.Name} {productName}")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var process = Process.Start(startInfo))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0 && !error.Contains("Exception"), error + output.Result);
			}
		}
	}
}

/*
 * Runs the built ifr program as a child process and checks its exit code, its console output and
 * the files it edits. Each test writes a rules XML file into its own temporary folder, passes that
 * file's path to Run, and reads back what the program printed and changed. On Unix, .NET resolves
 * ApplicationData from XDG_CONFIG_HOME, so the nyx settings folder ends up inside the temporary
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InFileReplace.Tests
{
	/// <summary>
	/// Every path of ifr ends in Environment.Exit, so each test runs the built program as a
	/// child process with its settings folder under a fresh temporary folder.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own empty folder.
		/// </summary>
		private readonly String home = Directory.CreateTempSubdirectory("ifr").FullName;

		public void Dispose()
		{
			// The delete is recursive because tests create the nyx subfolder and backup files
			// here.
			Directory.Delete(home, true);
		}

		private (int, String) Run(params String[] args)
		{
			// Standard input is redirected only so that Run can close it.
			ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
			psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ifr.dll"));
			foreach(String arg in args)
			{
				psi.ArgumentList.Add(arg);
			}
			psi.Environment["XDG_CONFIG_HOME"] = home;
			using(Process p = Process.Start(psi))
			{
				// Closed standard input lets "Press any key to exit." return at once.
				p.StandardInput.Close();
				// Reading all output before WaitForExit keeps a full output pipe from blocking the
				// child.
				String output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return (p.ExitCode, output);
			}
		}

		private String Rules(String xml)
		{
			String file = Path.Combine(home, "rules.xml");
			File.WriteAllText(file, xml);
			return file;
		}

		/// <summary>
		/// Values are concatenated unescaped, so the search and replace texts must already be valid
		/// XML text.
		/// </summary>
		private static String Rule(String cfgFile, String search, String replace)
		{
			return "<Configuration><CfgFile>" + cfgFile + "</CfgFile><Search>" + search + "</Search><Replace>" + replace + "</Replace></Configuration>";
		}

		[Fact]
		public void NoArgumentPrintsUsage()
		{
			(int code, String output) = Run();
			Assert.Equal(2, code);
			Assert.Contains("Usage:", output);
			Assert.Contains("ifr.exe <cfgfile>", output);
		}

		[Fact]
		public void BadRulesFileIsFatal()
		{
			(int code, String output) = Run(Path.Combine(home, "missing.xml"));
			Assert.Equal(3, code);
			Assert.Contains("Configuration file not found...", output);

			(code, output) = Run(Rules("not a rules file"));
			Assert.Equal(3, code);
			Assert.Contains("Error loading Configuration", output);

			(code, output) = Run(Rules("<ArrayOfConfiguration />"));
			Assert.Equal(3, code);
			Assert.Contains("No configuration found inside", output);
		}

		[Fact]
		public void ReplacesInTargetedFilesAndBacksThemUp()
		{
			String folder = Path.Combine(home, "nyx");
			String bookmarks = Path.Combine(folder, "nyx-bookmarks.xml");
			Directory.CreateDirectory(folder);
			// Only the first line holds either search text, so the edit count expected below is 1.
			File.WriteAllText(bookmarks, "<B host=\"oldhost\" user=\"alice\"/>\n<C/>\n");

			(int code, String output) = Run(Rules("<ArrayOfConfiguration>" + Rule("Bookmark", "oldhost", "newhost") + Rule("Bookmark", "alice", "carol") + Rule("Profiles", "a", "b") + "</ArrayOfConfiguration>"));

			Assert.Equal(0, code);
			Assert.Equal("<B host=\"newhost\" user=\"carol\"/>\n<C/>\n", File.ReadAllText(bookmarks));
			Assert.Equal("<B host=\"oldhost\" user=\"alice\"/>\n<C/>\n", File.ReadAllText(bookmarks + ".bak"));
			// The Profiles rule targets a file that was never written, so it leaves no backup and
			// is reported as skipped.
			Assert.Single(Directory.GetFiles(folder, "*.bak"));
			Assert.Contains("Sucessfully replaced: 1 lines edited.", output);
			Assert.Contains("Skipping file...", output);
		}

		[Fact]
		public void EmptySearchIsFatal()
		{
			String folder = Path.Combine(home, "nyx");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "nyx-history.xml"), "<H/>\n");

			(int code, String output) = Run(Rules("<ArrayOfConfiguration>" + Rule("History", "", "x") + "</ArrayOfConfiguration>"));

			Assert.Equal(3, code);
			Assert.Contains("Error parsing/editing file", output);
		}
	}
}

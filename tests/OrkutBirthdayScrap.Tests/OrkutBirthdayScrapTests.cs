using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace OrkutBirthdayScrap.Tests
{
	/// <summary>
	/// Runs the built program as its own process against the stand-in site, one behaviour a test. One
	/// class, so that the tests run one at a time: the site's ports and the program's mutex are one each.
	/// </summary>
	public class OrkutBirthdayScrapTests
	{
		const string Greeting = "Happy birthday, have a great year!";
		static readonly string Today = DateTime.Today.ToString("MM-dd");
		static readonly string FarOff = DateTime.Today.AddDays(10).ToString("MM-dd");

		static string Input(string password)
		{
			return "<?xml version=\"1.0\"?><input><username>tester@example.com</username><password>" + password
				+ "</password><scrap>" + Greeting + "</scrap></input>";
		}

		static Process Start(string dll, string folder, string arguments)
		{
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + " " + arguments)
			{
				WorkingDirectory = folder, RedirectStandardOutput = true, UseShellExecute = false
			};
			start.Environment["HOST_RESOLVER_RULES"] = "MAP www.orkut.com 127.0.0.1:5443,MAP www.orkut.co.in 127.0.0.1:5080";
			return Process.Start(start);
		}

		/// <summary>
		/// Starts the site with every friend's birthday far off unless settings say otherwise, runs the
		/// program in a new folder holding input (none when null), and returns what each printed. With
		/// twice, a second copy starts once the first has signed in, and prints first.
		/// </summary>
		static (string Program, string Site) Run(string input, string settings = "", bool twice = false)
		{
			var folder = Directory.CreateTempSubdirectory().FullName;
			if (input != null)
			{
				File.WriteAllText(Path.Combine(folder, "UserInputData.xml"), input);
			}
			var printed = new StringBuilder();
			Func<string> site = () => { lock (printed) return printed.ToString(); };
			using var siteProcess = Start("Orkut.dll", folder, "--Email=tester@example.com --Passwd=right --SignedIn=false "
				+ $"--Friends:0:Birthday={FarOff} --Friends:1:Birthday={FarOff} --Friends:2:Birthday={FarOff} " + settings);
			siteProcess.OutputDataReceived += (sender, e) => { lock (printed) printed.AppendLine(e.Data); };
			siteProcess.BeginOutputReadLine();
			void WaitFor(string text)
			{
				for (int i = 0; i < 600 && !site().Contains(text); i++)
				{
					Thread.Sleep(100);
				}
			}
			WaitFor("Application started");
			using var program = Start("OrkutBirthdayScrap.dll", folder, "");
			if (twice)
			{
				WaitFor("signed in");
			}
			var output = (twice ? Start("OrkutBirthdayScrap.dll", folder, "").StandardOutput.ReadToEnd() : "")
				+ program.StandardOutput.ReadToEnd();
			program.WaitForExit();
			siteProcess.Kill();
			siteProcess.WaitForExit();
			return (output, site());
		}

		[Fact]
		public void PostsGreetingToThisWeeksBirthdaysThatTakeScrapsThenLogsOut()
		{
			var later = DateTime.Today.AddDays(6).ToString("MM-dd");
			var (_, site) = Run(Input("right"), "--Friends:0:Name=Farah --Friends:0:Scraps=true "
				+ $"--Friends:1:Name=Nina --Friends:1:Birthday={Today} --Friends:1:Scraps=false "
				+ $"--Friends:2:Name=Leo --Friends:2:Birthday={later} --Friends:2:Scraps=true "
				+ $"--Friends:3:Name=Tom --Friends:3:Birthday={Today} --Friends:3:Scraps=true");
			Assert.Contains("scrap for Tom: " + Greeting, site);
			Assert.Contains("scrap for Leo: " + Greeting, site);
			Assert.DoesNotContain("scrap for Nina", site);
			Assert.DoesNotContain("scrap for Farah", site);
			Assert.EndsWith("signed out", site.Trim());
		}

		[Fact]
		public void LogsOutAnOpenSessionBeforeLoggingIn()
		{
			var (_, site) = Run(Input("right"), "--SignedIn=true");
			Assert.InRange(site.IndexOf("signed out"), 0, site.IndexOf("signed in"));
		}

		[Fact]
		public void PostsNothingWhenTheLoginFails()
		{
			var (program, site) = Run(Input("wrong"), $"--Friends:0:Birthday={Today} --Friends:0:Scraps=true");
			Assert.DoesNotContain("Some problem", program);
			Assert.DoesNotContain("signed in", site);
			Assert.DoesNotContain("scrap for", site);
		}

		[Fact]
		public void SaysSoWhenNoBirthdayFallsThisWeek()
		{
			var (program, site) = Run(Input("right"));
			Assert.Contains("Sorry Today you don't have any friend's birthday", program);
			Assert.Contains("signed out", site);
		}

		[Fact]
		public void ReportsAMissingInputFile()
		{
			var (program, _) = Run(null);
			Assert.Contains("Some problem has occured.Please Run this application once again", program);
			Assert.Equal(program.IndexOf("Some problem"), program.LastIndexOf("Some problem"));
		}

		[Fact]
		public void EndsWhileAnotherInstanceHoldsTheMutex()
		{
			using var mutex = new Mutex(true, "birthdayscrap.example");
			var (program, _) = Run(Input("right"));
			mutex.ReleaseMutex();
			Assert.Contains("Another instance of the app is running. Bye!", program);
			// A copy waiting while the first ends takes the mutex and runs in turn.
			var (_, site) = Run(Input("right"), "", true);
			Assert.NotEqual(site.IndexOf("signed in"), site.LastIndexOf("signed in"));
		}
	}
}

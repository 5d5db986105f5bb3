// Stand-in for the WatiN.Core library, with only the members that src/OrkutBirthdayScrap.cs calls.
// WatiN drives Internet Explorer through COM, which this platform lacks; this hands the work on to
// Selenium WebDriver driving Debian's Chromium (/usr/bin/chromium through /usr/bin/chromedriver).
using System;
using System.Linq;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;

namespace WatiN.Core.Exceptions
{
	public class ElementNotFoundException : Exception
	{
		public ElementNotFoundException(string what) : base("Could not find " + what) {}
	}
}

namespace WatiN.Core
{
	public class Settings
	{
		public bool MakeNewIeInstanceVisible = true;
	}

	/// <summary>
	/// What an element must match: an attribute (or its trimmed text) and, for ByIndex, its place
	/// among all descendants of its tag.
	/// </summary>
	public class Constraint
	{
		internal string Attribute, Value;
		internal int Index;

		internal bool Matches(IWebElement e)
		{
			return Attribute == null || (Attribute == "text" ? e.Text.Trim() : e.GetDomAttribute(Attribute)) == Value;
		}
	}

	public static class Find
	{
		public static Constraint ByText(string text) { return new Constraint { Attribute = "text", Value = text }; }
		public static Constraint ByName(string name) { return new Constraint { Attribute = "name", Value = name }; }
		public static Constraint ByClass(string name) { return new Constraint { Attribute = "class", Value = name }; }
		public static Constraint ByIndex(int index) { return new Constraint { Index = index }; }
	}

	/// <summary>
	/// Anything that holds elements. Nothing is kept: each use searches the page afresh from here.
	/// </summary>
	public abstract class ElementContainer
	{
		internal IE Browser;

		internal abstract ISearchContext Context();

		internal T Element<T>(string tags, Constraint by) where T : Element, new()
		{
			return new T { Browser = Browser, Parent = this, Tags = tags, By = by };
		}

		static Constraint ById(string id) { return new Constraint { Attribute = "id", Value = id }; }

		public Link Link(Constraint by) { return Element<Link>("a", by); }
		public Div Div(string id) { return Element<Div>("div", ById(id)); }
		public Div Div(Constraint by) { return Element<Div>("div", by); }
		public Table Table(Constraint by) { return Element<Table>("table", by); }
		public TextField TextField(string id) { return Element<TextField>("input,textarea", ById(id)); }
	}

	public class Element : ElementContainer
	{
		internal ElementContainer Parent;
		internal string Tags;
		internal Constraint By;

		IWebElement Find()
		{
			var found = Parent.Context().FindElements(OpenQA.Selenium.By.CssSelector(Tags)).Where(By.Matches);
			return found.Skip(By.Index).FirstOrDefault();
		}

		internal override ISearchContext Context()
		{
			var e = Find();
			if (e == null)
			{
				throw new Exceptions.ElementNotFoundException(Tags + " " + (By.Attribute ?? "index " + By.Index) + " " + By.Value);
			}
			return e;
		}

		public bool Exists
		{
			get
			{
				try { return Find() != null; }
				catch (Exceptions.ElementNotFoundException) { return false; }
			}
		}

		public string Text { get { return ((IWebElement)Context()).Text; } }

		public void Click() { ((IWebElement)Context()).Click(); }
	}

	public class Div : Element {}
	public class Table : Element {}
	public class Link : Element {}
	public class Button : Element {}

	public class TextField : Element
	{
		public void TypeText(string text)
		{
			var e = (IWebElement)Context();
			e.Clear();
			e.SendKeys(text);
		}
	}

	public class Frame : ElementContainer
	{
		internal string Id;

		internal override ISearchContext Context()
		{
			return Browser.Driver.SwitchTo().DefaultContent().SwitchTo().Frame(Id);
		}
	}

	/// <summary>
	/// The browser: a Chromium window, headless unless Settings.MakeNewIeInstanceVisible.
	/// </summary>
	public class IE : ElementContainer
	{
		public static Settings Settings = new Settings();
		internal ChromeDriver Driver;

		public IE()
		{
			Browser = this;
			var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium", AcceptInsecureCertificates = true };
			options.AddArgument("--no-sandbox");
			if (!Settings.MakeNewIeInstanceVisible)
			{
				options.AddArgument("--headless");
			}
			var rules = Environment.GetEnvironmentVariable("HOST_RESOLVER_RULES");
			if (rules != null)
			{
				options.AddArgument("--host-resolver-rules=" + rules);
			}
			var service = ChromeDriverService.CreateDefaultService("/usr/bin/chromedriver");
			service.SuppressInitialDiagnosticInformation = true;
			Driver = new ChromeDriver(service, options);
		}

		internal override ISearchContext Context() { return Driver.SwitchTo().DefaultContent(); }

		public string Url { get { return Driver.Url; } }

		public Frame Frame(string id) { return new Frame { Browser = this, Id = id }; }

		public Button Button(Constraint by) { return Element<Button>("input,button", by); }

		public void GoTo(string url) { Driver.Navigate().GoToUrl(url); }

		/// <summary>
		/// Waits until the page and each of its frames has finished loading. A click may start its
		/// navigation a moment late, so it looks only after a short pause.
		/// </summary>
		public void WaitForComplete()
		{
			for (int tries = 0; tries < 120; tries++)
			{
				Thread.Sleep(250);
				var frames = Driver.SwitchTo().DefaultContent().FindElements(OpenQA.Selenium.By.TagName("iframe"));
				var loaded = Loaded();
				foreach (var frame in frames)
				{
					Driver.SwitchTo().DefaultContent().SwitchTo().Frame(frame);
					loaded = loaded && Loaded();
				}
				if (loaded)
				{
					return;
				}
			}
		}

		bool Loaded()
		{
			return Driver.ExecuteScript("return document.readyState").Equals("complete");
		}

		public void Close() { Driver.Quit(); }
	}
}

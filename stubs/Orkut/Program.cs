// Stand-in for the social site that src/OrkutBirthdayScrap.cs drives, served on this machine: http on
// 127.0.0.1:5080 for www.orkut.co.in and https on 127.0.0.1:5443 for www.orkut.com, with a
// self-signed certificate made at start. It serves only the pages, ids and links that the program
// looks up, for the one account and the friends in appsettings.json.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// Serves sign-in, home and scrapbook pages as HTML strings, with friends read from configuration.
// One process-wide signedIn flag drives the flow: POST / sets it when Email and Passwd match the
// configured values, /Logout clears it, and GET / reads it to choose between redirecting and
// showing the form. Friends are addressed by list index as uid, and each sign-in, accepted scrap
// and sign-out is printed to the console.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var config = builder.Configuration;
using var key = RSA.Create(2048);
var certificate = new CertificateRequest("CN=www.orkut.com", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
	.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
var app = builder.Build();

const string Home = "http://www.orkut.co.in/Main#Home.aspx";
var friends = config.GetSection("Friends").GetChildren()
	.Select(f => new Friend(f["Name"], f["Birthday"], f.GetValue<bool>("Scraps"))).ToList();
var signedIn = config.GetValue<bool>("SignedIn");

IResult Page(string body) => Results.Content("<html><body>" + body + "</body></html>", "text/html");

IResult SignInPage(string message) => Page(message + "<form method='post' action='/'>"
	+ "<input type='text' id='Email' name='Email'><input type='password' id='Passwd' name='Passwd'>"
	+ "<input type='submit' name='signIn' value='Sign in'></form>");

app.MapGet("/", () => signedIn ? Results.Redirect(Home) : SignInPage(""));

app.MapPost("/", async (HttpRequest request) =>
{
	var form = await request.ReadFormAsync();
	if (form["Email"] != config["Email"] || form["Passwd"] != config["Passwd"])
	{
		return SignInPage("<p>The username or password you entered is incorrect.</p>");
	}
	signedIn = true;
	Console.WriteLine("signed in: " + form["Email"]);
	return Results.Redirect(Home);
});

app.MapGet("/Main", () => Page("<iframe id='orkutFrame' name='orkutFrame' src='Home.aspx' width='100%' height='600'></iframe>"));

// Friends whose birthday falls from today to six days on, each a div holding a blank photo div
// and a div of links.
app.MapGet("/Home.aspx", () =>
{
	var week = Enumerable.Range(0, 7).Select(d => DateTime.Today.AddDays(d).ToString("MM-dd")).ToList();
	var birthdays = string.Concat(friends.Select((f, uid) => !week.Contains(f.Birthday) ? "" :
		"<div><div></div><div><a>" + WebUtility.HtmlEncode(f.Name) + "</a>"
		+ (f.Scraps ? " <a href='Scrapbook.aspx?uid=" + uid + "'>leave a scrap</a>" : "") + "</div></div>"));
	return Page("<a href='Home.aspx'>Home</a> <a href='/Logout' target='_top'>Logout</a><div id='mbox'>"
		+ "<table><tr><td>Welcome</td></tr></table><table><tr><td>Friends: " + friends.Count + "</td></tr></table>"
		+ (birthdays == "" ? "" : "<table><tr><td>Birthdays this week<div class='boxgrid'>" + birthdays + "</div></td></tr></table>")
		+ "</div>");
});

app.MapGet("/Scrapbook.aspx", (int uid) => Page("<a href='Home.aspx'>Home</a><form method='post'>"
	+ "<textarea id='scrapText' name='scrapText'></textarea></form><a href='javascript:document.forms[0].submit()'>post scrap</a><ul>"
	+ string.Concat(friends[uid].Posted.Select(s => "<li>" + WebUtility.HtmlEncode(s) + "</li>")) + "</ul>"));

app.MapPost("/Scrapbook.aspx", async (HttpRequest request, int uid) =>
{
	if (!signedIn || !friends[uid].Scraps)
	{
		return Results.StatusCode(403);
	}
	var text = (await request.ReadFormAsync())["scrapText"].ToString();
	friends[uid].Posted.Add(text);
	Console.WriteLine("scrap for " + friends[uid].Name + ": " + text);
	return Results.Redirect("Scrapbook.aspx?uid=" + uid);
});

app.MapGet("/Logout", () =>
{
	signedIn = false;
	Console.WriteLine("signed out");
	return Results.Redirect("https://www.orkut.com/");
});

app.Run();

record Friend(string Name, string Birthday, bool Scraps)
{
	public List<string> Posted = new();
}

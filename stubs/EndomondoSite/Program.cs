// Stand-in for the Endomondo web site, which is gone: it serves only the pages and elements that
// EndomondoWebDriver looks for, for one account given at the start, and keeps the entered
// workouts in memory. Start: dotnet run --project stubs/EndomondoSite -- --urls http://127.0.0.1:5000 --email EMAIL --password PASSWORD
using System;
using System.Collections.Concurrent;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

// Runs a web app with one account taken from the email and password settings. A correct post to
// /login stores a random session id, sets it as the session cookie and redirects to /home. Other
// pages send requests with no known session to /login. Posting the manual form stores it under the
// next number with the account, prints its fields to the console and redirects to a summary. The
// summary shows the encoded fields only to that account and gives 404 otherwise.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
string email = builder.Configuration["email"], password = builder.Configuration["password"];
var sessions = new ConcurrentDictionary<string, string>();
var workouts = new ConcurrentDictionary<int, (string Account, IFormCollection Form)>();
int lastWorkoutId = 0;

const string loginForm = @"<form method=""post"" action=""/login"">
<input name=""email"" type=""text""><input name=""password"" type=""password"">
<div class=""signInButton"" onclick=""this.parentNode.submit()"">Sign in</div></form>";
const string manualForm = @"<form method=""post"" action=""/workouts"">
<select name=""sport""><option value=""0"">Cycling</option><option value=""2"">Running</option>
<option value=""3"">Running (treadmill)</option><option value=""35"">Other</option></select>
<input name=""startTime:dateField""><input name=""startTime:hoursField""><input name=""startTime:minutesField"">
<input name=""distance""><input name=""duration:hoursField""><input name=""duration:minutesField"">
<input name=""duration:secondsField""><textarea name=""notes""></textarea>
<a href=""#"" onclick=""okButton(); return false;"">OK</a></form>
<script>function okButton() { document.forms[0].submit(); }</script>";

IResult Page(string body) => Results.Content("<!DOCTYPE html><html><body>" + body + "</body></html>", "text/html");
string Account(HttpContext context) =>
    context.Request.Cookies.TryGetValue("session", out var id) && sessions.TryGetValue(id, out var account) ? account : null;
string Text(IFormCollection form, string name) => WebUtility.HtmlEncode(form[name].ToString());

app.MapGet("/login", () => Page(loginForm));
app.MapPost("/login", (HttpContext context) =>
{
    if (context.Request.Form["email"] != email || context.Request.Form["password"] != password)
    {
        return Page("<p>Wrong email or password.</p>" + loginForm);
    }
    string id = Guid.NewGuid().ToString("N");
    sessions[id] = email;
    context.Response.Cookies.Append("session", id);
    return Results.Redirect("/home");
});
app.MapGet("/home", (HttpContext context) => Account(context) == null ? Results.Redirect("/login")
    : Page(@"<div class=""personalMenu"">" + WebUtility.HtmlEncode(Account(context)) + "</div>"));
app.MapGet("/workouts/create", (HttpContext context) => Account(context) == null ? Results.Redirect("/login")
    : Page(@"<div class=""manualWorkout"" onclick=""location.href='/workouts/create/manual'"">Manual entry</div>"));
app.MapGet("/workouts/create/manual", (HttpContext context) => Account(context) == null ? Results.Redirect("/login") : Page(manualForm));
app.MapPost("/workouts", (HttpContext context) =>
{
    string account = Account(context);
    if (account == null)
    {
        return Results.Redirect("/login");
    }
    var form = context.Request.Form;
    int id = System.Threading.Interlocked.Increment(ref lastWorkoutId);
    workouts[id] = (account, form);
    Console.WriteLine("Stored workout {0} for {1}: sport={2}; date={3}; start={4}:{5}; distance={6}; duration={7}:{8}:{9}; notes={10}",
        id, account, form["sport"], form["startTime:dateField"], form["startTime:hoursField"], form["startTime:minutesField"],
        form["distance"], form["duration:hoursField"], form["duration:minutesField"], form["duration:secondsField"], form["notes"]);
    return Results.Redirect("/workouts/" + id);
});
app.MapGet("/workouts/{id:int}", (HttpContext context, int id) =>
{
    string account = Account(context);
    if (account == null || !workouts.TryGetValue(id, out var workout) || workout.Account != account)
    {
        return Results.NotFound();
    }
    var form = workout.Form;
    return Page(string.Format(@"<div class=""tab-panel""><ul class=""summary"">
<li class=""sport"">Sport <span class=""value"">{0}</span></li>
<li class=""start"">Start <span class=""value"">{1} {2}:{3}</span></li>
<li class=""distance"">Distance <span class=""value"">{4} km</span></li>
<li class=""duration"">Duration <span class=""value"">{5}h {6}m {7}s</span></li></ul></div>
<div id=""workoutNotes""><div><p>{8}</p></div></div>",
        Text(form, "sport"), Text(form, "startTime:dateField"), Text(form, "startTime:hoursField"), Text(form, "startTime:minutesField"),
        Text(form, "distance"), Text(form, "duration:hoursField"), Text(form, "duration:minutesField"), Text(form, "duration:secondsField"), Text(form, "notes")));
});

app.Run();

/*
 * Runs the web driver tests against a local site process. IClassFixture builds one
 * EndomondoSiteFixture for the class, so the site starts once and its tests share one in-memory
 * store. Each test creates its own driver, drives login, navigation or a manual entry, checks the
 * result and closes the driver. The workout test also checks the console line the site prints for
 * the stored entry, which the fixture gathers into Output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EndomondoWebAccess;
using OpenQA.Selenium;
using OpenQA.Selenium.PhantomJS;
using SuuntoAmbitConnector;
using Xunit;

namespace Suunto2Endomondo.Tests
{
    /// <summary>
    /// Starts the Endomondo site stand-in on a free local port and points ENDOMONDO_URL at it. At
    /// the end it stops the stand-in and the chromedriver processes that a failed test leaves running.
    /// </summary>
    public sealed class EndomondoSiteFixture : IDisposable
    {
        public const string Email = "runner@example.com", Password = "secret";
        public readonly List<string> Output = new List<string>();
        private readonly Process site;
        /// <summary>
        /// Ids of chromedriver processes that were already running, so Dispose kills only those
        /// started since.
        /// </summary>
        private readonly HashSet<int> chromeDriversBefore = new HashSet<int>();

        public EndomondoSiteFixture()
        {
            foreach (Process chromeDriver in Process.GetProcessesByName("chromedriver")) chromeDriversBefore.Add(chromeDriver.Id);
            // Port 0 makes the system pick a free loopback port, and the listener is stopped at
            // once so the site process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var started = new ManualResetEventSlim();
            var start = new ProcessStartInfo("dotnet", $"EndomondoSite.dll --urls {url} --email {Email} --password {Password}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            };
            site = Process.Start(start);
            // The handler is attached before BeginOutputReadLine starts raising events. It runs on
            // another thread, hence the lock on Output that the tests also take. The null that
            // ends the output is stored too.
            site.OutputDataReceived += (sender, e) =>
            {
                lock (Output) { Output.Add(e.Data); }
                // ASP.NET Core prints "Now listening on" once its server accepts requests, which
                // marks the site as ready.
                if (e.Data != null && e.Data.Contains("Now listening on")) started.Set();
            };
            site.BeginOutputReadLine();
            // If the site does not report within 60 seconds, the constructor fails, and so does
            // every test in the class.
            Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "the site stand-in did not start");
            Environment.SetEnvironmentVariable("ENDOMONDO_URL", url);
        }

        public void Dispose()
        {
            site.Kill();
            site.WaitForExit();
            foreach (Process chromeDriver in Process.GetProcessesByName("chromedriver"))
            {
                if (!chromeDriversBefore.Contains(chromeDriver.Id)) chromeDriver.Kill();
            }
        }
    }

    public class EndomondoWebDriverTests : IClassFixture<EndomondoSiteFixture>
    {
        private readonly EndomondoSiteFixture site;

        public EndomondoWebDriverTests(EndomondoSiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void CreatesPhantomJSDriver()
        {
            EndomondoWebDriver driver = EndomondoWebDriver.Create(EndomondoWebDriver.WebDriverType.PhantomJS);
            // An exact type match, so a subclass would not pass.
            Assert.Equal(typeof(PhantomJSDriver), driver.GetType());
            driver.Close();
        }

        [Fact]
        public void LogsInWithTheRightAccountAndReachesTheManualForm()
        {
            EndomondoWebDriver driver = EndomondoWebDriver.Create(EndomondoWebDriver.WebDriverType.PhantomJS);
            driver.Login(EndomondoSiteFixture.Email, EndomondoSiteFixture.Password);
            Assert.True(driver.IsWebSiteOpen());
            Assert.True(driver.IsLoggedIn());

            driver.NavigateToManualWorkoutSite();
            Assert.True(driver.IsManualWorkoutSiteOpen());
            driver.Close();
        }

        [Fact]
        public void WrongPasswordIsNotLoggedInAndOffTheFormNoWorkoutIsCreated()
        {
            EndomondoWebDriver driver = EndomondoWebDriver.Create(EndomondoWebDriver.WebDriverType.PhantomJS);
            driver.Login(EndomondoSiteFixture.Email, "wrong");
            Assert.False(driver.IsLoggedIn());
            // The refused login leaves the browser on the login page, and the test expects
            // CreateManualWorkout to throw NoSuchWindowException there.
            Assert.Throws<NoSuchWindowException>(() => driver.CreateManualWorkout(new Workout(DateTime.Today, 4, 60L, "")));
            driver.Close();
        }

        [Fact]
        public void CreatesTheWorkoutReadFromASuuntoExport()
        {
            var reader = new SuuntoAmbitFileReader(SuuntoAmbitConnectorTests.DataFolder);
            reader.LoadWorkoutFile("workout.xml");
            Workout workout = reader.CreateWorkoutObject();

            EndomondoWebDriver driver = EndomondoWebDriver.Create(EndomondoWebDriver.WebDriverType.PhantomJS);
            driver.CreateManualWorkout(EndomondoSiteFixture.Email, EndomondoSiteFixture.Password, workout);
            Assert.True(driver.IsWorkoutCreated(workout));
            // A workout that matches in start, activity and duration but has other notes must not
            // count as created.
            Assert.False(driver.IsWorkoutCreated(new Workout(workout.StartDate, workout.Activity, workout.DurationInSeconds, "Other notes")));
            driver.Close();

            lock (site.Output)
            {
                // EndsWith skips the workout number, which depends on how many entries the shared
                // site has stored. Traced values: activity 4 maps to sport 2, 12345 m prints as
                // 12.345, and 3726 s prints as 1:2:6 (3600 + 120 + 6). Hours and minutes have no
                // leading zeros.
                Assert.Contains(site.Output, line => line != null && line.EndsWith(
                    $"for {EndomondoSiteFixture.Email}: sport=2; date=2014-05-03; start=9:5; distance=12.345; duration=1:2:6; notes=Created by Suunto2Endomondo"));
            }
        }
    }
}

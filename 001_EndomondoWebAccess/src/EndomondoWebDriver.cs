/*
 * Drives a real browser through Selenium to log in to the Endomondo website, fill in its
 * manual-workout form from a Workout and check the saved result. Create builds the wrapped
 * browser, and every later call acts on that one page session in order: Login opens the login
 * page, NavigateToManualWorkoutSite moves to the form, CreateManualWorkout fills and submits it,
 * and IsWorkoutCreated reads it back. The Is… checks treat any failure to find their marker
 * element as false.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.PhantomJS;
using OpenQA.Selenium.Support.UI;
using System;
using System.Linq;
using SuuntoAmbitConnector;

namespace EndomondoWebAccess
{
    public class EndomondoWebDriver
    {
        /// <summary>
        /// Selects which Selenium browser driver Create starts; any other value makes Create throw
        /// NotSupportedException.
        /// </summary>
        public enum WebDriverType
        {
            IE,
            Firefox,
            PhantomJS
        }

        private IWebDriver driver;
        /// <summary>
        /// Set only by OpenWebSite and never cleared, so it records that the login page was
        /// requested, not that it is still showing.
        /// </summary>
        private bool webSiteOpened;

        // The site's base address, a setting so that another host (such as a stand-in) can serve it.
        private static string WebSiteUrl
        {
            get { return Environment.GetEnvironmentVariable("ENDOMONDO_URL") ?? "https://www.endomondo.com"; }
        }

        private EndomondoWebDriver(IWebDriver driver)
        {
            this.driver = driver;
        }

        public static EndomondoWebDriver Create(WebDriverType webDriverType)
        {
            IWebDriver driver;
            switch(webDriverType)
            {
                case WebDriverType.IE:
                    driver = new InternetExplorerDriver();
                    break;
                case WebDriverType.Firefox:
                    driver = new FirefoxDriver();
                    break;
                case WebDriverType.PhantomJS:
                    driver = new PhantomJSDriver();
                    break;
                default:
                    throw new NotSupportedException();
            }

            // With this implicit wait, each FindElement polls up to 30 seconds before throwing, so
            // the Is… checks below can take that long to return false.
            driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(30);

            return new EndomondoWebDriver(driver);
        }

        public void Close()
        {
            // Quit ends the browser process; the instance cannot be used after this.
            driver.Quit();
        }

        public void OpenWebSite()
        {
            driver.Navigate().GoToUrl(WebSiteUrl + "/login");
            webSiteOpened = true;
        }

        public void Login()
        {
        }

        public bool IsWebSiteOpen()
        {
            return webSiteOpened;
        }

        public Type GetType()
        {
            return driver.GetType();
        }

        /// <summary>
        /// Opens the login page itself first, so it can be called on a fresh driver; it does not
        /// wait for or confirm the result, which IsLoggedIn checks.
        /// </summary>
        public void Login(string username, string password)
        {
            OpenWebSite();

            IWebElement elementNameInputField = driver.FindElement(By.Name("email"));
            elementNameInputField.SendKeys(username);

            IWebElement elementPasswordInputField = driver.FindElement(By.Name("password"));
            elementPasswordInputField.SendKeys(password);

            IWebElement elementSignInButton = driver.FindElement(By.CssSelector("div.signInButton"));
            elementSignInButton.Click();
        }

        /// <summary>
        /// Presence of the personal menu is taken as the logged-in sign; any exception, including
        /// the timeout from the implicit wait, yields false.
        /// </summary>
        public bool IsLoggedIn()
        {
            try
            {
                driver.FindElement(By.CssSelector("div.personalMenu"));
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        public bool IsManualWorkoutSiteOpen()
        {
            try
            {
                driver.FindElement(By.Name("sport"));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void NavigateToManualWorkoutSite()
        {
            driver.Navigate().GoToUrl(WebSiteUrl + "/workouts/create");
            
            // The form is reached by clicking the manual-workout tile on the create page, which
            // IsManualWorkoutSiteOpen then detects by the sport field.
            IWebElement imageAddManual = driver.FindElement(By.CssSelector("div.manualWorkout"));
            imageAddManual.Click();
        }

        public bool IsWorkoutCreated(Workout expectedWorkout)
        {
            try
            {
                // Leaves any frame the driver has switched into, so the search starts from the
                // top-level page.
                driver.SwitchTo().DefaultContent();
                IWebElement commentField = driver.FindElement(By.Id("workoutNotes")).FindElement(By.TagName("div")).FindElement(By.TagName("p"));
                if (!commentField.Text.Equals(expectedWorkout.Comment))
                {
                    return false;
                }

                driver.SwitchTo().DefaultContent();
                IWebElement durationField = driver.FindElement(By.CssSelector("div.tab-panel")).FindElement(By.CssSelector("ul.summary")).FindElement(By.CssSelector("li.duration")).FindElement(By.CssSelector("span.value"));
                // Each duration part is checked only when non-zero and only as a substring: for 1
                // h 5 min 0 s the text must contain "1" and "5", and the seconds are skipped.
                if (expectedWorkout.GetDurationHourPart() > 0)
                {
                    if (!durationField.Text.Contains(expectedWorkout.GetDurationHourPart().ToString()))
                    {
                        return false;
                    }
                }

                if (expectedWorkout.GetDurationMinutePart() > 0)
                {
                    if (!durationField.Text.Contains(expectedWorkout.GetDurationMinutePart().ToString()))
                    {
                        return false;
                    }
                }

                if (expectedWorkout.GetDurationSecondPart() > 0)
                {
                    if (!durationField.Text.Contains(expectedWorkout.GetDurationSecondPart().ToString()))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        public void CreateManualWorkout(Workout workout)
        {
            // Requires the form to be open already, as after NavigateToManualWorkoutSite;
            // otherwise it throws before touching any field.
            if(!IsManualWorkoutSiteOpen())
            {
                throw new NoSuchWindowException("Manual workout site is not open");
            }

            IWebElement dropdownActivity = driver.FindElement(By.Name("sport"));
            SelectElement selectElementActivityDropdown = new SelectElement(dropdownActivity);
            // The option value is the Endomondo activity type mapped from the workout's activity.
            selectElementActivityDropdown.SelectByValue(EndomondoActivityMapping.GetEndomondoActivityType(workout.Activity).ToString());
            
            SetValueOnElementByName("startTime:dateField", workout.StartDate.Date.ToString("yyyy-MM-dd"));
            SetValueOnElementByName("startTime:hoursField", workout.StartDate.Hour.ToString());
            SetValueOnElementByName("startTime:minutesField", workout.StartDate.Minute.ToString());
   
            // For a whole-number meter value such as 12345 this builds "12.345" km, and 50 becomes
            // "0.050", because the remainder is zero-padded to three digits.
            SetValueOnElementByName("distance", (workout.DistanceInMeters/1000).ToString() + "." + (workout.DistanceInMeters%1000).ToString("000"));
   
            SetValueOnElementByName("duration:hoursField", workout.GetDurationHourPart().ToString());
            SetValueOnElementByName("duration:minutesField", workout.GetDurationMinutePart().ToString());
            SetValueOnElementByName("duration:secondsField", workout.GetDurationSecondPart().ToString());
   
            SetValueOnElementByName("notes", workout.Comment);
   
            IWebElement btnOk = driver.FindElement(By.XPath("//a[contains(@onclick,'okButton')]"));
            btnOk.Click();
        }

        private void SetValueOnElementByName(string elementName, string value)
        {
            IWebElement element = driver.FindElement(By.Name(elementName));
            // Clearing first makes the sent keys replace any prefilled value instead of appending
            // to it.
            element.Clear();
            element.SendKeys(value);
        }

        /// <summary>
        /// Runs the full path in the order the form needs: log in, open the form, then fill and
        /// submit it.
        /// </summary>
        public void CreateManualWorkout(string username, string password, Workout workout)
        {
            Login(username, password);
            NavigateToManualWorkoutSite();

            CreateManualWorkout(workout);
        }
    }
}

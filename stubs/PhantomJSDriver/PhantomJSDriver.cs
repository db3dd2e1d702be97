// Stand-in for Selenium's PhantomJSDriver, which left Selenium.WebDriver after 3.13.1 and whose
// browser, PhantomJS, can't be had here. It hands on to headless Chromium through chromedriver
// (Debian's packages chromium and chromium-driver), with the arguments it needs as root on a
// closed network.
using OpenQA.Selenium.Chrome;

namespace OpenQA.Selenium.PhantomJS
{
    public class PhantomJSDriver : ChromeDriver
    {
        public PhantomJSDriver()
            : base(CreateOptions())
        {
        }

        private static ChromeOptions CreateOptions()
        {
            var options = new ChromeOptions();
            options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--no-first-run",
                "--disable-background-networking", "--disable-component-update", "--disable-sync");
            return options;
        }
    }
}

/*
 * A window that sends one workout to Endomondo as a manual entry. Picking a Suunto Ambit XML file
 * parses it into a Workout and copies its fields into the text boxes. The create button then
 * either sends that parsed Workout as it is, or, when no file is loaded, builds one from the text
 * boxes. It sends the workout through a PhantomJS web driver after logging in. The two fields
 * carry state between the handlers: a null suuntoFile tells create to read the text boxes.
 */
using EndomondoWebAccess;
using Microsoft.Win32;
using SuuntoAmbitConnector;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace Suunto2EndomondoTestApp
{
    /// <summary>
    /// Interaction logic for Suunto2EndomondoTestApplication.xaml
    /// </summary>
    public partial class Suunto2EndomondoTestApplication : Window
    {
        /// <summary>
        /// Set only after a successful parse. While it is set, the create handler sends
        /// suuntoWorkout unchanged, so edits made to the text boxes after parsing are not read.
        /// </summary>
        FileInfo suuntoFile;
        /// <summary>
        /// Holds either the parsed workout or one built from the text boxes. The manual path
        /// rebuilds it on every create.
        /// </summary>
        Workout suuntoWorkout;

        public Suunto2EndomondoTestApplication()
        {
            InitializeComponent();
        }

        private void selectSuuntoFile_Click(object sender, RoutedEventArgs e)
        {
            // Both are cleared before the dialog opens, and the file again when parsing fails, so a
            // cancelled or failed selection falls back to the manual-input path on the next create.
            suuntoWorkout = null;
            suuntoFile = null;

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "Document";
            dlg.DefaultExt = ".xml"; // Default file extension
            dlg.Filter = "XML documents (.xml)|*.xml"; // Filter files by extension

            // Only a confirmed dialog goes on; a cancel leaves both fields null.
            if (dlg.ShowDialog().Value)
            {
                selectedSuuntoFileLog.Text = "The Suunto file is beeing parsed. Please wait...";

                try
                {
                    suuntoFile = new FileInfo(dlg.FileName);
                    // The reader is given the folder, then loads the file by name within it. That
                    // load comes before CreateWorkoutObject builds the Workout.
                    var reader = new SuuntoAmbitFileReader(suuntoFile.DirectoryName);
                    reader.LoadWorkoutFile(suuntoFile.Name);

                    suuntoWorkout = reader.CreateWorkoutObject();

                    dateTextBox.Text = suuntoWorkout.StartDate.ToString("yyyy-MM-dd");
                    activityTextBox.Text = suuntoWorkout.Activity.ToString();
                    // Kilometres and three-digit metres are joined with a dot, the form that the
                    // create button reads back: 12050 m shows "12.050".
                    distanceTextBox.Text = string.Format("{0}.{1:000}", suuntoWorkout.GetDistanceKilometerPart(), suuntoWorkout.GetDistanceMeterPart());
                    durationTextBoxHours.Text = suuntoWorkout.GetDurationHourPart().ToString();
                    durationTextBoxMinutes.Text = suuntoWorkout.GetDurationMinutePart().ToString();
                    durationTextBoxSeconds.Text = suuntoWorkout.GetDurationSecondPart().ToString();
                    commentTextBox.Text = suuntoWorkout.Comment;

                    selectedSuuntoFileLog.Text = "Parsing successful.";
                }
                catch (Exception ex)
                {
                    suuntoFile = null;
                    selectedSuuntoFileLog.Text = ex.Message;
                }
            }
        }
                
        private void createManualWorkoutFromFile_Click(object sender, RoutedEventArgs e)
        {
            createdWorkoutLog.Text = "The workout is beeing created. Please wait...";

            // Credentials are checked before any workout is built, so a missing one stops the
            // handler with nothing sent.
            if (string.IsNullOrEmpty(usernameTextBox.Text) || string.IsNullOrEmpty(passwordTextBox.Password))
            {
                createdWorkoutLog.Text = "Username and password are required.";
                return;
            }

            if (suuntoFile == null)
            {
                // On the manual path, the date is the only required box. An empty activity
                // defaults to 1, and empty duration parts and distance default to 0.
                if (string.IsNullOrEmpty(dateTextBox.Text))
                {
                    createdWorkoutLog.Text = "Cannot find a loaded Suunto Ambit file or valid user defined input data. Please select a file first or enter data accordingly.";
                    return;
                }

                try
                {
                    DateTime dateTime;
                    // TryParse uses the current culture, so formats other than yyyy-MM-dd may also
                    // be accepted.
                    if (!DateTime.TryParse(dateTextBox.Text, out dateTime))
                    {
                        createdWorkoutLog.Text = "Cannot convert the entered start date. Are you using the correct format yyyy-MM-dd?";
                        return;
                    }

                    // Each number is parsed as a short and then widened to int. Text that is not a
                    // whole number, or falls outside -32768..32767, throws and is reported by the
                    // catch below.
                    int activity = !string.IsNullOrEmpty(activityTextBox.Text) ? short.Parse(activityTextBox.Text) : 1;
                    int hours = !string.IsNullOrEmpty(durationTextBoxHours.Text) ? short.Parse(durationTextBoxHours.Text) : 0;
                    int minutes = !string.IsNullOrEmpty(durationTextBoxMinutes.Text) ? short.Parse(durationTextBoxMinutes.Text) : 0;
                    int seconds = !string.IsNullOrEmpty(durationTextBoxSeconds.Text) ? short.Parse(durationTextBoxSeconds.Text) : 0;
                    // Kilometres with "." or "," as the separator, whatever the culture: "12.5"
                    // gives 12500 m.
                    long distanceInMeters = string.IsNullOrEmpty(distanceTextBox.Text) ? 0 : (long)(decimal.Parse(distanceTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture) * 1000);
                                    
                    suuntoWorkout = new Workout(dateTime, activity, hours, minutes, seconds, commentTextBox.Text);
                    // Distance is not a constructor argument, so it is assigned after the Workout
                    // is built.
                    suuntoWorkout.DistanceInMeters = distanceInMeters;
                }
                catch (Exception ex)
                {
                    createdWorkoutLog.Text = "Verify user defined input data! " + ex.Message;
                    return;
                }
            }

            EndomondoWebDriver endomondoWebDriver = null;
            try
            {
                // Each create opens its own driver, then logs in, opens the manual-workout page
                // and creates the entry, in that order. If any step throws, its message is shown
                // and the remaining steps are skipped.
                endomondoWebDriver = EndomondoWebDriver.Create(EndomondoWebDriver.WebDriverType.PhantomJS);

                endomondoWebDriver.Login(usernameTextBox.Text, passwordTextBox.Password);
                endomondoWebDriver.NavigateToManualWorkoutSite();
                endomondoWebDriver.CreateManualWorkout(suuntoWorkout);

                createdWorkoutLog.Text = "The workout has been successfully created";
            }
            catch (Exception ex)
            {
                createdWorkoutLog.Text = ex.Message;
            }
            finally
            {
                // The driver is closed whether or not a step threw.
                if (endomondoWebDriver != null)
                {
                    endomondoWebDriver.Close();
                }
            }
        }
    }
}

/*
 * Tests the Suunto export reader, the Workout type and the activity mapping, using files in the
 * Data folder beside the test assembly. A file must be loaded with LoadWorkoutFile before values
 * are read, and CreateWorkoutObject builds the Workout from that file.
 */
using System;
using System.Globalization;
using System.IO;
using SuuntoAmbitConnector;
using Xunit;

namespace Suunto2Endomondo.Tests
{
    public class SuuntoAmbitConnectorTests
    {
        internal static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

        [Fact]
        public void ReadsAnExportWithoutRootIntoAWorkout()
        {
            var reader = new SuuntoAmbitFileReader(DataFolder);
            Assert.True(reader.HasWorkoutFiles);

            reader.LoadWorkoutFile("workout.xml");
            Assert.True(reader.IsWorkoutFileLoaded);
            Assert.Equal("workout.xml", reader.GetWorkoutFileName());
            Workout workout = reader.CreateWorkoutObject();

            Assert.Equal(new DateTime(2014, 5, 3, 9, 5, 0), workout.StartDate);
            Assert.Equal(4, workout.Activity);
            // 3726 seconds is 1 h 2 min 6 s, and 12345 m is 12.345 km.
            Assert.Equal(3726, workout.DurationInSeconds);
            Assert.Equal(12345, workout.DistanceInMeters);
            Assert.Equal("Created by Suunto2Endomondo", workout.Comment);

            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // German culture writes decimals with a comma, so getting the same duration under
                // de-DE shows that the reading does not depend on the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(3726, reader.CreateWorkoutObject().DurationInSeconds);
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave de-DE set for later
                // code on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReaderErrorPaths()
        {
            var reader = new SuuntoAmbitFileReader(DataFolder);
            // Reading before any load throws InvalidOperationException. A missing file throws
            // FileNotFoundException and leaves the reader unloaded.
            Assert.Throws<InvalidOperationException>(() => reader.ReadSingleValue("Duration"));
            Assert.Throws<FileNotFoundException>(() => reader.LoadWorkoutFile("missing.xml"));
            Assert.False(reader.IsWorkoutFileLoaded);

            reader.LoadWorkoutFile("no-distance.xml");
            Assert.Throws<ArgumentNullException>(() => reader.ReadSingleValue(""));
            // A file with no distance reads as 0 rather than throwing, and the Workout carries
            // that 0.
            Assert.Equal(0, reader.ReadDistance());
            Assert.Equal(0, reader.CreateWorkoutObject().DistanceInMeters);
        }

        [Fact]
        public void WorkoutPartsAndSummary()
        {
            var workout = new Workout(new DateTime(2014, 5, 3), 4, 1, 2, 5, "Morning run");
            // 1 × 3600 + 2 × 60 + 5 = 3725 seconds, which splits back into the same parts.
            Assert.Equal(3725, workout.DurationInSeconds);
            Assert.Equal(new[] { 1, 2, 5 }, new[] { workout.GetDurationHourPart(), workout.GetDurationMinutePart(), workout.GetDurationSecondPart() });
            // Removing \r lets the comparison hold whether ToString ends lines with \r\n or \n.
            Assert.Equal("Start date: 2014-05-03\nActivity: 4\nDuration: 1h 2min 5sec\nComment: Morning run\n", workout.ToString().Replace("\r", ""));

            workout.DistanceInMeters = 12045;
            // 12045 m splits into 12 whole kilometres and 45 metres left over.
            Assert.Equal(12, workout.GetDistanceKilometerPart());
            Assert.Equal(45, workout.GetDistanceMeterPart());
            Assert.Contains("Distance: 12km 45m\n", workout.ToString().Replace("\r", ""));
        }

        [Fact]
        public void WorkoutRefusesNegativeDurations()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new Workout(DateTime.Today, 4, 0, -1, 0, ""));
            Assert.Throws<ArgumentOutOfRangeException>(() => new Workout(DateTime.Today, 4, -1L, ""));
        }

        [Fact]
        public void MapsKnownActivitiesAndRefusesOthers()
        {
            // Activity ids 4, 3, 5 and 25 map to 2, 0, 3 and 35, the values in the site's sport
            // list. An unmapped id such as 1 throws ArgumentException.
            Assert.Equal(2, EndomondoActivityMapping.GetEndomondoActivityType(4));
            Assert.Equal(0, EndomondoActivityMapping.GetEndomondoActivityType(3));
            Assert.Equal(3, EndomondoActivityMapping.GetEndomondoActivityType(5));
            Assert.Equal(35, EndomondoActivityMapping.GetEndomondoActivityType(25));
            Assert.Throws<ArgumentException>(() => EndomondoActivityMapping.GetEndomondoActivityType(1));
        }
    }
}

/*
 * Holds one workout's start time, activity code, duration, distance and comment, and prints them
 * as text. Both constructors route through InitializeWorkout, which assigns the duration via the
 * DurationInSeconds setter, so a negative total throws. The second constructor first rejects
 * negative hour, minute or second parts and folds them into seconds. The Get…Part methods split
 * the stored seconds and metres into display units for ToString.
 */
using System;
using System.Text;

namespace SuuntoAmbitConnector
{
    public class Workout
    {
        /// <summary>
        /// Backing field for DurationInSeconds; it is only written through that property's setter,
        /// which rejects negative values.
        /// </summary>
        long durationInSeconds;

        public Workout(DateTime startDate, int activity, long durationInSeconds, string comment)
        {
            InitializeWorkout(startDate, activity, durationInSeconds, comment);
        }

        public Workout(DateTime startDate, int activity, int hourPart, int minutePart, int secondPart, string comment)
        {
            if (hourPart < 0 || minutePart < 0 || secondPart < 0)
            {
                throw new ArgumentOutOfRangeException("hourPart|minutePart|secondPart", "Hours, minutes and seconds cannot be less than zero.");
            }

            // Example: 1 hour, 2 minutes, 3 seconds gives 3600 + 120 + 3 = 3723 seconds.
            int durationInSeconds = (hourPart * 60 * 60) + (minutePart * 60) + secondPart;

            InitializeWorkout(startDate, activity, durationInSeconds, comment);
        }

        private void InitializeWorkout(DateTime startDate, int activity, long durationInSeconds, string comment)
        {
            this.StartDate = startDate;
            this.Activity = activity;
            // Goes through the property setter rather than the field, so a negative duration
            // throws ArgumentOutOfRangeException here.
            this.DurationInSeconds = durationInSeconds;
            this.Comment = comment;
        }

        /// <summary>
        /// Workout start Date + time.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Workout activity type.
        /// </summary>
        public int Activity { get; set; }

        /// <summary>
        /// Duration of the workout in seconds.
        /// </summary>
        public long DurationInSeconds 
        { 
            get
            {
                return durationInSeconds;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("durationInSeconds", "Duration cannot be less than zero.");
                }

                this.durationInSeconds = value;
            }
        }

        /// <summary>
        /// Distance travelled by the user in a workout.
        /// </summary>
        public long DistanceInMeters { get; set; }

        /// <summary>
        /// User comment on the workout.
        /// </summary>
        public string Comment { get; set; }

        public int GetDurationHourPart()
        {
            // Example: 3723 seconds / 60 / 60 = 1 hour.
            return (int)DurationInSeconds / 60 / 60;
        }

        public int GetDurationMinutePart()
        {
            long minutes = DurationInSeconds / 60;
            // The remainder keeps the value within 0 to 59; 3723 seconds is 62 minutes, giving 2.
            long minutePart = minutes % 60;
            return (int)minutePart;
        }

        public int GetDurationSecondPart()
        {
            // Example: 3723 % 60 = 3 seconds.
            return (int)DurationInSeconds % 60;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format("Start date: {0}", StartDate.ToString("yyyy-MM-dd")));
            sb.AppendLine(String.Format("Activity: {0}", Activity));
            sb.AppendLine(String.Format("Duration: {0}h {1}min {2}sec", GetDurationHourPart(), GetDurationMinutePart(), GetDurationSecondPart()));
            // The distance line is left out when the distance is zero, such as when it was never
            // set.
            if (DistanceInMeters > 0) 
            {
                sb.AppendLine(String.Format("Distance: {0}km {1}m", GetDistanceKilometerPart(), GetDistanceMeterPart()));
            }
            sb.AppendLine(String.Format("Comment: {0}", Comment));

            return sb.ToString();
        }

        public int GetDistanceKilometerPart()
        {
            // Example: 5432 metres gives 5 km; GetDistanceMeterPart gives the 432 remaining
            // metres.
            return (int)DistanceInMeters / 1000;
        }

        public int GetDistanceMeterPart()
        {
            return (int)DistanceInMeters % 1000;
        }
    }
}

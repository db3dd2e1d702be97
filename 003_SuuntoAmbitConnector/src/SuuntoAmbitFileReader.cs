using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace SuuntoAmbitConnector
{
    /// <summary>
    /// Reads entries from a Suunto Ambit XML file.
    /// The Suunto Ambit device is a GPS wrist watch that can be used as a multififunction fitness device.
    /// 
    /// This class is not thread safe.
    /// </summary>
    public class SuuntoAmbitFileReader
    {
        private DirectoryInfo workoutFileRepository;
        private string currentWorkoutFileName;
        private XmlDocument _currentWorkoutXmlFile;

        public SuuntoAmbitFileReader(string suuntoAmbitWorkoutRepository)
        {
            workoutFileRepository = new DirectoryInfo(suuntoAmbitWorkoutRepository);
        }

        public bool HasWorkoutFiles
        {
            get { return workoutFileRepository.GetFiles().Count() > 0; }
        }

        /// <summary>
        /// Suunto provides its XML files without a root node, this method simluates
        /// the root node inclusion by readin the file as text (including the exporter
        /// XML declaration in the document).
        /// </summary>
        public XmlDocument ReadWorkoutFileAsXml(string workoutFileName)
        {
            // Stripped from the file text and re-added once in front of the synthetic root,
            // because a declaration inside an element is not well-formed XML.
            const string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

            var workoutFile = new XmlDocument();
            // No resolver is set, so external DTDs and entities referenced by the export are not
            // fetched while loading.
            workoutFile.XmlResolver = null;
            // The name is used as a search pattern, so wildcards may match several files; only the
            // first match is read.
            var matchingFiles = workoutFileRepository.GetFiles(workoutFileName, SearchOption.TopDirectoryOnly);

            if (matchingFiles.Count() == 0)
            {
                throw new FileNotFoundException("Suunto workout not found", workoutFileName);
            }

            using (StreamReader sr = new StreamReader(matchingFiles.First().FullName))
            {
                string fileContent = sr.ReadToEnd();
                fileContent = fileContent.Replace(xmlDeclaration, "");
                // Wrapping in a root element lets several top-level elements (such as header and
                // samples) parse as one document.
                workoutFile.LoadXml(String.Format("{0}<root>{1}</root>", xmlDeclaration, fileContent));
            }

            return workoutFile;
        }

        /// <summary>
        /// Loads a sports workout as an XML file. Only one workout file can be loaded at a time.
        /// </summary>
        /// <param name="workoutFileName">A file name with a Suunto file name format.</param>
        public void LoadWorkoutFile(string workoutFileName)
        {
            // The document is stored before the name, so a failed read leaves the previous workout
            // loaded and consistent.
            CurrentWorkoutXmlFile = ReadWorkoutFileAsXml(workoutFileName);
            currentWorkoutFileName = workoutFileName;
        }
        
        /// <summary>
        /// Retrieves the node value for the requested node in a Suunto Ambit XML file.
        /// A file has to be loaded using the LoadWorkoutFile method. Throws ArgumentNullException
        /// when nodeName is null or empty. Throws InvalidOperationException when no workout has been loaded.
        /// </summary>
        /// <param name="nodeName">The XML element to retrieve.</param>
        /// <returns>The value of the requested node.</returns>
        public string ReadSingleValue(string nodeName)
        {
            if (String.IsNullOrEmpty(nodeName)) 
            {
                throw new ArgumentNullException("nodeName");
            }

            // SelectSingleNode returns null for a missing element, so InnerText then throws
            // NullReferenceException rather than returning empty.
            return CurrentWorkoutXmlFile.SelectSingleNode(GetXPathSelector(nodeName)).InnerText;
        }

        /// <summary>
        /// Retrievas the node value for the requested node and converts it into a .Net DateTime value.
        /// </summary>
        public DateTime ReadSingleValueAsDateTime(string nodeName)
        {
            string value = this.ReadSingleValue(nodeName);
            // Parsed with the current culture, so the same file can yield different dates on
            // machines with different regional settings.
            return DateTime.Parse(value);
        }

        /// <summary>
        /// Read the node value for the requested node and converts it into an integer value.
        /// </summary>
        public int ReadSingleValueAsInt(string nodeName)
        {
            string value = this.ReadSingleValue(nodeName);
            return int.Parse(value);
        }

        /// <summary>
        /// Read the node value for the requested node and converts it into a double-precision floating point value.
        /// </summary>
        public double ReadSingleValueAsDouble(string nodeName)
        {
            string value = this.ReadSingleValue(nodeName);
            // The export writes a dot as the decimal separator, whatever the machine's culture.
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Read the node value for the requested node and converts it into a long value.
        /// </summary>
        public long ReadSingleValueAsLong(string nodeName)
        {
            string value = this.ReadSingleValue(nodeName);
            return long.Parse(value);
        }

        private string GetXPathSelector(string nodeName)
        {
            return String.Format("root/header/{0}", nodeName);
        }

        /// <summary>
        /// Whether or not a workout file has been loaded using the LoadWorkoutFile method.
        /// </summary>
        public bool IsWorkoutFileLoaded { 
            get { return !String.IsNullOrEmpty(GetWorkoutFileName()); }
        }

        /// <summary>
        /// Returns the currently loaded workout file name, or null when no workout file has been loaded.
        /// </summary>
        public string GetWorkoutFileName()
        {
            return currentWorkoutFileName;
        }

        private XmlDocument CurrentWorkoutXmlFile
        {
            get 
            {
                // Loaded state is tracked by the file name, not the document, so LoadWorkoutFile
                // must set both.
                if (!IsWorkoutFileLoaded)
                {
                    throw new InvalidOperationException("A Suunto Ambit workout file must be loaded using method LoadWorkoutFile()");
                }

                return _currentWorkoutXmlFile; 
            }
            set { _currentWorkoutXmlFile = value; }
        }

        public double ReadDuration()
        {
            return this.ReadSingleValueAsDouble("Duration");
        }

        /// <summary>
        /// Read the travelled distance from the current workout.  If the entry
        /// is missing from the XML file, 0 is returned.
        /// </summary>
        public long ReadDistance()
        {
            // A missing node yields 0; a decimal value such as "5000.7" is rounded to whole metres,
            // and unparsable text throws.
            long distance = 0;
            try
            {
                distance = Convert.ToInt64(this.ReadSingleValueAsDouble("Distance"));
            }
            catch (NullReferenceException)
            {
            }

            return distance;
        }

        public DateTime ReadStartDate()
        {
            return this.ReadSingleValueAsDateTime("DateTime");
        }

        public int ReadActivityType()
        {
            return this.ReadSingleValueAsInt("ActivityType");
        }

        public Workout CreateWorkoutObject()
        {
            DateTime startDate = this.ReadStartDate();
            int activityType = this.ReadActivityType();
            // Convert.ToInt64 rounds to nearest with ties to even, so 3600.5 becomes 3600 and
            // 3601.5 becomes 3602.
            long durationInSeconds = Convert.ToInt64(this.ReadDuration());
            long distanceInMeters = this.ReadDistance();

            // Activity keeps the raw watch code; mapping to the training log type is done
            // separately by EndomondoActivityMapping.
            Workout suuntoWorkout = new Workout(startDate, activityType, durationInSeconds, "Created by Suunto2Endomondo");
            suuntoWorkout.DistanceInMeters = distanceInMeters;

            return suuntoWorkout;
        }
    }
}

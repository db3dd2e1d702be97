using System;
using System.Collections.Generic;
using System.Linq;

namespace SuuntoAmbitConnector
{
    /// <summary>
    /// Responsible for retrieving Endomondo activity types from Suunto workout types.
    /// 
    /// In order to complete this class a Endomondo server is required. The mapping
    /// here is based on the Endomondo activity list that is found at:
    /// 
    /// http://api.endomondo.com/api/1/workouts/types/
    /// </summary>
    public static class EndomondoActivityMapping
    {
        /// <summary>
        /// Built lazily on first use by the EndomondoActivityMap property; not guarded for
        /// concurrent first access.
        /// </summary>
        private static Dictionary<int, int> _endomondoActivityMap;

        public static int GetEndomondoActivityType(int suuntoAmbitActivityCode)
        {
            // Only codes added to the map below are accepted; any other code, including zero or
            // negative ones, throws instead of falling back to a default type.
            if (! EndomondoActivityMap.ContainsKey(suuntoAmbitActivityCode))
            {
                throw new ArgumentException(string.Format("Suunto Ambit activity {0} does not exist", suuntoAmbitActivityCode), "suuntoAmbitActivityCode");
            }

            return EndomondoActivityMap[suuntoAmbitActivityCode];
        }

        private static Dictionary<int, int> EndomondoActivityMap
        {
            get 
            {
                if (_endomondoActivityMap == null)
                {
                    // Filled once and reused for the process lifetime; adding the same key twice
                    // here would throw on first access.
                    _endomondoActivityMap = new Dictionary<int,int>();

                    // Suunto       => Endomondo
                    // RUNNING      => RUN
                    _endomondoActivityMap.Add(4, 2);
                    // CYCLING      => BIKE_GENERAL
                    _endomondoActivityMap.Add(3, 0);
                    // TREADMILL    => RUN_TREADMILL
                    _endomondoActivityMap.Add(5, 3);

                    // Workout       => OTHER (?)
                    _endomondoActivityMap.Add(25, 35);
                }
                
                return _endomondoActivityMap; 
            }
        }
    }
}

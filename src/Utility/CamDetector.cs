/*
 * Groups camera records, the car's Android location and a detection index as public and private
 * state.
 */
using System.Timers;
using Android.Locations;
using static SpeedCam.Utility.AppProperties;
using Xamarin.Essentials;

namespace SpeedCam.Utility
{
    public class CamDetector
    {
        public CamRecord CamRecords;
        public Android.Locations.Location CarPosition;

        /// <summary>
        /// Starts at -1, which is below every valid zero-based index.
        /// </summary>
        int DetectedIndex = -1;

        ~CamDetector()
        {
        }
    }
}

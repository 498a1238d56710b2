using System;
using TIPSSystem.Hardware;
using TIPSSystem.Properties;

namespace TIPSSystem.Utilities
{
    /// <summary>
    /// Every conversion reads TipsController.Current.Configuration.SystemUnit on each call without
    /// a null check, so both must be set.
    /// </summary>
    public class Units
    {
        /// <summary>
        /// Convert the provided inches value to user defined units, which 
        /// may be imperial or metric.
        /// </summary>
        /// <param name="inches">The value to convert to user-defined units.</param>
        /// <returns>The converted value in user defined units.</returns>
        public static double ConvertFromInches(double inches)
        {
            double userValue;

            // convert the provided value in inches into
            // the user defined units (either imperial or metric)
            switch (TipsController.Current.Configuration.SystemUnit)
            {
                case SystemUnit.Imperial:
                    userValue = inches;
                    break;

                case SystemUnit.Metric:
                    // 39.37 inches per meter: 39.37 in gives 1.0 m.
                    userValue = inches / 39.37;
                    break;

                // An unrecognized unit passes the value through as inches.
                default:
                    userValue = inches;
                    break;
            }

            return userValue;
        }

        /// <summary>
        /// Convert the provided user defined units to inches (imperial).
        /// </summary>
        /// <param name="userValue">The value to convert to inches.</param>
        /// <returns>The hardware value in inches.</returns>
        public static double ConvertToInches(double userValue)
        {
            double hwValue;

            // convert the provided user defined units value into
            // the hardware units in inches (imperial).
            switch (TipsController.Current.Configuration.SystemUnit)
            {
                case SystemUnit.Imperial:
                    hwValue = userValue;
                    break;

                case SystemUnit.Metric:
                    // 0.5 m gives 19.685 in.
                    hwValue = userValue * 39.37;
                    break;

                default:
                    hwValue = userValue;
                    break;
            }

            return hwValue;
        }

        /// <summary>
        /// Convert inches per second to custom units stored per job.
        /// </summary>
        public static double ConvertFromInchesPerSecond(double inchesPerSecond)
        {
            double userValue;

            switch (TipsController.Current.Configuration.SystemUnit)
            {
                case SystemUnit.Imperial:
                    userValue = inchesPerSecond;
                    break;

                case SystemUnit.Metric:
                    // 10 in/s gives 10 * 60 / 39.37, about 15.24 m/min.
                    userValue = inchesPerSecond * 60.0 / 39.37; // meters per minute
                    break;

                default:
                    userValue = inchesPerSecond;
                    break;
            }

            return userValue;
        }


        /// <summary>
        /// Convert custom unit stored per job to inches per second.
        /// </summary>
        public static double ConvertToInchesPerSecond(double userValue)
        {
            double inchesPerSecond;

            switch (TipsController.Current.Configuration.SystemUnit)
            {
                case SystemUnit.Imperial:
                    inchesPerSecond = userValue;
                    break;

                case SystemUnit.Metric:
                    // Inverse of the conversion above: 15.24 m/min gives about 10 in/s.
                    inchesPerSecond = userValue * 39.37 / 60.0; // meters per minute
                    break;

                default:
                    // Unlike the other three conversions, an unrecognized unit throws here instead
                    // of passing through.
                    throw new NotSupportedException(string.Format(Resources.UnsupportedSystemUnitException, TipsController.Current.Configuration.SystemUnit.ToString()));
            }

            return inchesPerSecond;
        }
    }
}

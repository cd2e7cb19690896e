/*
 * Three WPF value converters for binding plan settings. PlanModeConverter and FtpModeConverter
 * share the same logic for radio-button groups. Each button passes its own number as
 * ConverterParameter, and Convert checks the button when the bound int equals that number.
 * ConvertBack writes the number back only for the button being checked. ScheduleTypeConverter
 * translates in both directions between the stored schedule codes and positions in the schedule
 * selector.
 */
using System;
using System.Windows.Data;

namespace BackupPlan.Plan
{
    public class PlanModeConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed int, because it is unboxed directly. The parameter goes
        /// through Convert.ToInt32, so a XAML string such as "2" works. Example: Mode 1 with
        /// parameter "1" gives true, and with "2" gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            else
            {
                int intValue = (int)value;
                int intParameter = System.Convert.ToInt32(parameter);
                return (intValue == intParameter);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                // A null value or parameter writes 0 to the source instead of leaving it alone.
                return 0;
            }
            else
            {
                // An unchecked button leaves the source alone, so a button clearing in a group
                // does not overwrite the mode just chosen.
                bool boolValue = (bool)value;
                if (boolValue == true)
                {
                    // The parameter may be a string from XAML; the source holds an int.
                    return System.Convert.ToInt32(parameter);
                }
                else
                {
                    return Binding.DoNothing;
                }
            }
        }
    }

    public class FtpModeConverter : IValueConverter
    {
        /// <summary>
        /// Same logic as PlanModeConverter.Convert; a null value or parameter shows the button
        /// unchecked.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            else
            {
                int intValue = (int)value;
                int intParameter = System.Convert.ToInt32(parameter);
                return (intValue == intParameter);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return 0;
            }
            else
            {
                bool boolValue = (bool)value;
                if (boolValue == true)
                {
                    return System.Convert.ToInt32(parameter);
                }
                else
                {
                    // Returning DoNothing for the unchecked button keeps the value that the newly
                    // checked button just wrote.
                    return Binding.DoNothing;
                }
            }
        }
    }

    public class ScheduleTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source value selects index 0.
            if (value == null)
            {
                return 0;
            }
            else
            {
                // UImode (0..4)
                // 0: Once             ==> Setting Data: 0: ONCE
                // 1: Daily            ==> Setting Data: 2: DAILY
                // 2: Weekly           ==> Setting Data: 4: WEEKLY
                // 3: Monthly          ==> Setting Data: 3: MONTHLY
                // 4: At program start ==> Setting Data: 5: PROGRAM_START

                // Schedule --> PlanWindow
                // 0: ONCE          ==> 0: Once
                // 2: DAILY         ==> 1: Daily
                // 3: MONTHLY       ==> 3: Monthly
                // 4: WEEKLY        ==> 2: Weekly
                // 5: PROGRAM_START ==> 4: At program start
                // Default
                int intValue = 0;
                // Weekly and Monthly swap places: stored 4 (WEEKLY) shows at index 2 and stored 3
                // (MONTHLY) at index 3.
                switch ((int)value)
                {
                    case 0:
                        intValue = 0;
                        break;
                    case 2:
                        intValue = 1;
                        break;
                    case 3:
                        intValue = 3;
                        break;
                    case 4:
                        intValue = 2;
                        break;
                    case 5:
                        intValue = 4;
                        break;
                }
                // Codes with no case, such as 1 or 6, leave intValue at 0, so they display as
                // Once.
                return intValue;
            }
        }

        /// <summary>
        /// Inverse of Convert: index 0 writes 0, 1 writes 2, 2 writes 4, 3 writes 3 and 4 writes 5.
        /// The round trip holds for these five codes, so choosing Weekly (index 2) stores 4, which
        /// reads back as index 2.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }
            else
            {
                int intValue = 0;
                switch ((int)value)
                {
                    case 0:
                        intValue = 0;
                        break;
                    case 1:
                        intValue = 2;
                        break;
                    case 2:
                        intValue = 4;
                        break;
                    case 3:
                        intValue = 3;
                        break;
                    case 4:
                        intValue = 5;
                        break;
                }
                // An index outside 0 to 4 writes 0, the same code as Once.
                return intValue;
            }
        }
    }
}

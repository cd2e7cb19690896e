/*
 * Holds a plan's schedule: date and time fields, a type code, a set of seven flags and a set of
 * thirty-one flags, each raising change notifications through ViewModelBase. PlanVM exposes it
 * through SchedProperty, which zeroes the date and time fields whenever the plan's Mode is not 1.
 */
using ASTUIExtendAPI.MVVM;

namespace BackupPlan.Plan
{
    public class ScheduleProperty : ViewModelBase
    {
        private int _year;
        private int _month;
        private int _day;
        private int _hour;
        private int _min;
        private int _rType;
        #region Function
        /// <summary>
        /// Produces Year/Month/Day Hour:Min without padding, so all-zero fields print "0/0/0 0:0".
        /// </summary>
        public override string ToString()
        {
            string str = string.Format("{0}/{1}/{2} {3}:{4}", Year, Month, Day, Hour, Min,Rtype);
            return str;
        }
        #endregion

        #region Public Property
        public int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                OnPropertyChanged("Year");
            }
        }

        public int Month
        {
            get { return _month; }
            set
            {
                _month = value;
                OnPropertyChanged("Month");
            }
        }

        public int Day
        {
            get { return _day; }
            set
            {
                _day = value;
                OnPropertyChanged("Day");
            }
        }

        public int Hour
        {
            get { return _hour; }
            set
            {
                _hour = value;
                OnPropertyChanged("Hour");
            }
        }

        public int Min
        {
            get { return _min; }
            set
            {
                _min = value;
                OnPropertyChanged("Min");
            }
        }

        public int Rtype
        {
            get { return _rType; }
            set
            {
                _rType = value;
                OnPropertyChanged("Rtype");
            }
        }

        /// <summary>
        /// Seven flags, all false at first. Changing one element raises no notification; only
        /// assigning a whole new array does.
        /// </summary>
        private bool[] _scheWeek = new bool[7];
        public bool[] ScheWeek
        {
            get { return _scheWeek; }
            set
            {
                _scheWeek = value;
                OnPropertyChanged("ScheWeek");
            }
        }

        /// <summary>
        /// Thirty-one flags, all false at first, with the same notification rule as ScheWeek.
        /// </summary>
        private bool[] _scheMonth = new bool[31];
        public bool[] ScheMonth
        {
            get { return _scheMonth; }
            set
            {
                _scheMonth = value;
                OnPropertyChanged("ScheMonth");
            }
        }
        #endregion
    }
}

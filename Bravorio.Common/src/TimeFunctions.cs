/*
 * Converts between local wall-clock times and a uint time mark, which counts hundredths of a
 * second since midnight on 1 January. The mark can come from DateTime.Now or from a fixed-position
 * string. TimeMarkToTime converts it back, always into the current year. All conversions share the
 * 1-based month-length table, in which February has 28 days; the leap day is added separately. A
 * full leap year is 3,162,240,000 ticks, which fits in a uint.
 */
using log4net;
using System;
using System.Globalization;
using System.Reflection;
namespace Bravorio.Common
{
	public class TimeFunctions
	{
		private static readonly ILog sLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// 100 ticks per second times 86,400 seconds gives 8,640,000.
		/// </summary>
		private const uint cOneDay = 8640000;
		private const uint cOneHour = 360000;
		private const uint cOneMinute = 6000;
		private const uint cOneSecond = 100;

		private static byte[] sDaysOfMonth;
		private static byte[] DaysOfMonth
		{
			get
			{
				if (sDaysOfMonth == null)
				{
					sDaysOfMonth = new byte[]{
				   0,           // Wert 0 ist zu ignorieren
				  31,           // jan
				  28,           // feb
				  31,           // mar
				  30,           // apr
				  31,           // may
				  30,           // jun     
				  31,           // jul 
				  31,           // aug 
				  30,           // sep
				  31,           // oct
				  30,           // nov
				  31 };
				}

				return sDaysOfMonth;
			}
		}

		private static bool IsLeapYear(int year)
		{
			return DateTime.IsLeapYear(year);
		}

		public static uint GetCurrentTimeMark()
		{
			uint day;
			int i = 1;

			DateTime baseTime = DateTime.Now;

            // 8640000 ^= number of 1/100 sec ticks per day

			// calculate days
			day = 0;
            // Adds the lengths of the months before the current one. After the loop, i equals
            // Month, so i > 2 means March or later.
            for (i = 1; i < baseTime.Month; i++)
            {
               day += DaysOfMonth[i];
 
            }

            day += (uint)baseTime.Day - 1;

            if (IsLeapYear(baseTime.Year) && (i > 2))
               day++;

			// For example, 1 March of a leap year is 31 + 28 + 0 + 1 = day 60, which gives
			// 518,400,000 at midnight.
			uint timemark = day * cOneDay;

			// calculate hours
			timemark += (uint)(baseTime.Hour * cOneHour);

			// calculate minutes
			timemark += (uint)(baseTime.Minute * cOneMinute);

			// calculate seconds
			timemark += (uint)(baseTime.Second * cOneSecond);

			// calculate 1/100 seconds
            timemark += (uint)(baseTime.Millisecond / 10);	// 1 tick ^= 10 msec

            return timemark;
		}


        public static DateTime TimeMarkToTime(uint timeMark)
        {
            int Mounth, monthIndex, i;
            int Year = DateTime.Now.Year;
            bool leapYear = IsLeapYear(Year);
         

            // Zero-based day of the year, plus the remaining hundredths within that day.
            uint day = (timeMark / cOneDay);
            uint rest = timeMark % cOneDay;

            // A uint mark covers at most about 497 days, so subtracting one year length always
            // brings the index into range. The Year value stays the current year.
            if (leapYear)
            {
                if (day > 365)
                    day = day - 366;
            }
            else
            {
                if (day > 364)
                    day = day - 365;
            }
            Mounth = 0;
            monthIndex = 1;

            i = (int)day;


            // Subtracts month lengths until the index goes negative, and that month holds the day.
            // Example, non-leap year, day 59: 59 - 31 = 28, 28 - 28 = 0, 0 - 31 = -31, so the
            // month is March.
            for (; monthIndex <= 12; monthIndex++)
            {
                i = i - DaysOfMonth[monthIndex];
                if (monthIndex == 2)
                {
                    if (leapYear)
                        i--;
                }

                if (i < 0)
                {
                    Mounth = monthIndex;
                    break;

                }

            }
            // Adds back the length of the month where the index went negative: -31 + 31 + 1 = 1
            // March. For day 59 in a leap year, the index reaches -1 in February, which gives 0 +
            // 1 = 29 February.
            int dayOfMonth = i + DaysOfMonth[monthIndex] + 1;
            if (monthIndex == 2)
            {
                if (leapYear)
                    dayOfMonth++;
            }
            day = rest / cOneHour;
            rest = rest % cOneHour;
            int h = (int)day;

            day = rest / cOneMinute;
            rest = rest % cOneMinute;
            int m = (int)day;

            day = rest / cOneSecond;
            rest = rest % cOneSecond;
            int s = (int)day;

            // Converts the leftover hundredths to milliseconds.
            return new DateTime(Year, Mounth, dayOfMonth, h, m, s, (int)rest * 10);

        }


		public static uint TimeStringToTimeMark(string strTime)
		{
			const int minLength = 22;
			uint timeMark;
			uint days = 0;

			// Returns 0 on short input, which is also the mark for 1 January 00:00:00.00.
			if (strTime.Length < minLength)
			{
				if (sLog.IsErrorEnabled) sLog.ErrorFormat(
"Length of the time mark string is to short. Min length {0} char \nTime mark= {1} Length= {2}", minLength, strTime, strTime.Length);
				return 0;
			}

			//Tage
			uint month = uint.Parse(strTime.Substring(3, 2));
			int i = 0;
			// Theoretisch wäre alles noch 1/100 sekunden genau,
			// um besser propotionierten code zu haben, wurde
			// ich doch von Tag, Stunde, Minute, Sekunde und
			// 1/100 sekunde sprechen
			for (int loop = 1; loop < month; loop++)
			{
				days += DaysOfMonth[loop];
				i = loop;
			}

			days += uint.Parse(strTime.Substring(0, 2));

			if (IsLeapYear(int.Parse(strTime.Substring(6, 4))) && (month > 2))
				days++;

			// Makes the day of month zero-based. For example, "15.03.2024 10:20:30.45" gives 74
			// days, so 639,360,000 + 3,600,000 + 120,000 + 3,000 + 45 = 643,083,045.
			days--;

			timeMark = days * cOneDay;

			//Stunden
			timeMark += uint.Parse(strTime.Substring(11, 2)) * cOneHour;

			// Minuten
			timeMark += uint.Parse(strTime.Substring(14, 2)) * cOneMinute;

			// Sekunden
			timeMark += uint.Parse(strTime.Substring(17, 2)) * cOneSecond;

			// 1/100 Sekunden
			timeMark += uint.Parse(strTime.Substring(20, 2));

			return timeMark;
		}

		public static string TimeMarkToTimeString(uint timeMark)
		{
			DateTime time = TimeMarkToTime(timeMark);

			// time.ToString() uses the current culture, so only the appended hundredths are
			// culture independent.
			return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", time.ToString(), (time.Millisecond / 10).ToString("00"));
		}
	}
}

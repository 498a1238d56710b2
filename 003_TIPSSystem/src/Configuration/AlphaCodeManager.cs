using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Tsg.Utilities;
using TSGCompact.UI.CE;

namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Owns the eight tables for its whole lifetime and never replaces them after construction, so
    /// a list reference obtained from GetAlphaCodeList stays valid across Load calls.
    /// </summary>
    public class AlphaCodeManager
    {
        /// <summary>
        /// Each table is positioned by unit number starting at 0, and the default entry at position
        /// n carries Index n; LoadList relies on this when it uses a loaded Index as a list
        /// position.
        /// </summary>
        private List<IAlphaCode> m_alphaHours;
        private List<IAlphaCode> m_alphaMinutes;
        private List<IAlphaCode> m_alphaDays;
        private List<IAlphaCode> m_alphaDaysOfYear;
        private List<IAlphaCode> m_alphaDates;
        private List<IAlphaCode> m_alphaWeeks;
        private List<IAlphaCode> m_alphaMonths;
        private List<IAlphaCode> m_alphaYears;

        /// <summary>
        /// Filling the tables here is what lets Load work, because Load only replaces codes in
        /// existing slots and never adds entries.
        /// </summary>
        public AlphaCodeManager()
        {
            LoadDefaultValues();
        }

        /// <summary>
        /// Each line creates an instance only to reach GetDefaultCodes. The resulting sizes are 24
        /// hours, 60 minutes, 7 weekdays, 366 days of year, 31 dates, 53 weeks, 12 months and 99
        /// years.
        /// </summary>
        private void LoadDefaultValues()
        {
            m_alphaHours = new AlphaHour().GetDefaultCodes();
            m_alphaMinutes = new AlphaMinute().GetDefaultCodes();
            m_alphaDays = new AlphaDay().GetDefaultCodes();
            m_alphaDaysOfYear = new AlphaDayOfYear().GetDefaultCodes();
            m_alphaDates = new AlphaDate().GetDefaultCodes();
            m_alphaWeeks = new AlphaWeek().GetDefaultCodes();
            m_alphaMonths = new AlphaMonth().GetDefaultCodes();
            m_alphaYears = new AlphaYear().GetDefaultCodes();
        }

        /// <summary>
        /// This functions loads all alpha code types and their codes from the provided file.
        /// </summary>
        /// <remarks>
        /// This function MUST be called AFTER the LoadDefaultValues function is called because the loaded values will NOT update all alpha codes in the list.
        /// </remarks>
        public void Load(string alphaCodesFilePath)
        {
            // An XmlException is shown in a message box and not rethrown; exceptions of other
            // types are not caught in this method.
            try
            {
                // The root name is the same one Save writes. Each LoadList pair below must match
                // what Save and the per-class Save methods write, for example an "alphaHours"
                // section holding "alphaHour" items.
                Serializer serializer = new Serializer(alphaCodesFilePath, "tips.ui.alphaCodes", false);

                //load each alpha code set
                LoadList(serializer, "alphaHours", "alphaHour", typeof(AlphaHour), m_alphaHours);
                LoadList(serializer, "alphaMinutes", "alphaMinute", typeof(AlphaMinute), m_alphaMinutes);
                LoadList(serializer, "alphaDays", "alphaDay", typeof(AlphaDay), m_alphaDays);
                LoadList(serializer, "alphaDaysOfYear", "alphaDayOfYear", typeof(AlphaDayOfYear), m_alphaDaysOfYear);
                LoadList(serializer, "alphaDates", "alphaDate", typeof(AlphaDate), m_alphaDates);
                LoadList(serializer, "alphaWeeks", "alphaWeek", typeof(AlphaWeek), m_alphaWeeks);
                LoadList(serializer, "alphaMonths", "alphaMonth", typeof(AlphaMonth), m_alphaMonths);
                LoadList(serializer, "alphaYears", "alphaYear", typeof(AlphaYear), m_alphaYears);
            }
            catch (XmlException e)
            {
                CustomMessageBox.Show(string.Format("Alpha Code Load Error: {0}\nNothing was loaded.", e.Message));
            }
        }

        /// <summary>
        /// Writes all eight tables in a fixed order under the same root name that Load reads. Any
        /// exception at any step is shown in a message box and not rethrown, so the caller does not
        /// learn of a failed save.
        /// </summary>
        public void Save(string alphaCodesFilePath)
        {
            try
            {
                Serializer serializer = new Serializer(alphaCodesFilePath, "tips.ui.alphaCodes", true);

                //save each alpha code set
                SaveList(serializer, "alphaHours", m_alphaHours);
                SaveList(serializer, "alphaMinutes", m_alphaMinutes);
                SaveList(serializer, "alphaDays", m_alphaDays);
                SaveList(serializer, "alphaDaysOfYear", m_alphaDaysOfYear);
                SaveList(serializer, "alphaDates", m_alphaDates);
                SaveList(serializer, "alphaWeeks", m_alphaWeeks);
                SaveList(serializer, "alphaMonths", m_alphaMonths);
                SaveList(serializer, "alphaYears", m_alphaYears);

                serializer.Save();
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(string.Format("Alpha Code Save Error: {0}", e.Message));
            }
        }

        /// <summary>
        /// Reads collection and sets the 'Code' value at the index position specified by the 'Index' field.
        /// </summary>
        public void LoadList(Serializer serializer, string collectionName, string individualName, Type type, List<IAlphaCode> alphaCodes)
        {
            // The concrete type is passed along with the collection and item names, and every
            // element of the returned list is then treated as an IAlphaCode.
            System.Collections.ArrayList list = serializer.ReadCollection(collectionName, individualName, type);
            foreach (IAlphaCode code in list)
            {
                // Only Code is copied into the entry already at position Index, so the table's
                // size and its Index values never change. For example, an "alphaHour" item with
                // hour 5 and code "Q" sets hour 5's code to "Q". An Index outside 0 to Count-1
                // makes the List indexer throw ArgumentOutOfRangeException, and Load does not
                // catch it.
                alphaCodes[code.Index].Code = code.Code;
            }
        }

        public void SaveList(Serializer serializer, string sectionName, List<IAlphaCode> alphaCodes)
        {
            serializer.BeginSection(sectionName);
            // The foreach casts each entry to ISerializer, so every entry must implement it, as
            // all eight classes in this file do. Each entry writes its own item section nested
            // inside sectionName.
            foreach (ISerializer code in alphaCodes)
            {
                code.Save(serializer);
            }
            serializer.EndSection();
        }

        /// <summary>
        /// Returns the manager's own list rather than a copy, so changes made through it are what
        /// Save writes later. An AlphaCodeType without a case here gets a new empty list that is
        /// not stored anywhere.
        /// </summary>
        public List<IAlphaCode> GetAlphaCodeList(AlphaCodeType type)
        {
            switch (type)
            {
                case AlphaCodeType.Hour:
                    return m_alphaHours;
                case AlphaCodeType.Minute:
                    return m_alphaMinutes;
                case AlphaCodeType.Day:
                    return m_alphaDays;
                case AlphaCodeType.DayOfYear:
                    return m_alphaDaysOfYear;
                case AlphaCodeType.Date:
                    return m_alphaDates;
                case AlphaCodeType.Week:
                    return m_alphaWeeks;
                case AlphaCodeType.Month:
                    return m_alphaMonths;
                case AlphaCodeType.Year:
                    return m_alphaYears;
            }
            return new List<IAlphaCode>();
        }
    }

    /// <summary>
    /// Holds one hour's code, where Index is the hour from 0 to 23. The same object serves as a
    /// table entry and, through ISerializer, as one "alphaHour" item in the file.
    /// </summary>
    class AlphaHour : ISerializer, IAlphaCode
    {
        private int m_hour;
        private string m_code;

        #region Properties
        public int Index { get { return m_hour; } set { m_hour = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        /// <summary>
        /// A fixed limit exposed through IAlphaCode; nothing in this file checks Code against it.
        /// </summary>
        public int MaxLength { get { return 2; } }
        #endregion

        #region Constructors
        public AlphaHour() { }
        public AlphaHour(int hour, string code)
        {
            m_hour = hour;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 24 alpha codes - one for each hour period
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            // Held as an int so it can be incremented and then turned back into a character with
            // Convert.ToChar.
            int letter = 'A';

            var codes = new List<IAlphaCode>();
            for (int hour = 0; hour < 24; hour++)
            {
                if (letter == 'I' || letter == 'O') letter++; //skip any I's and O's - not valid alpha codes

                codes.Add(new AlphaHour(hour, Convert.ToChar(letter).ToString()));

                letter++;
            }
            return codes;
        }

        #region Interface functions

        public void Save(Serializer serializer)
        {
            // The section name must equal the item name that AlphaCodeManager.Load passes to
            // LoadList, and the keys must equal those read by Load below.
            serializer.BeginSection("alphaHour");
            serializer.Write("hour", m_hour);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // Reads the same two keys that Save writes, with -1 supplied alongside the hour key.
            // LoadList later uses this hour as a table position.
            m_hour = serializer.Read("hour", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaMinute : ISerializer, IAlphaCode
    {
        private int m_minute;
        private string m_code;

        #region Properties
        public int Index { get { return m_minute; } set { m_minute = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        public int MaxLength { get { return 2; } }
        #endregion

        #region Constructors
        public AlphaMinute() { }
        public AlphaMinute(int minute, string code)
        {
            m_minute = minute;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 60 alpha codes - one for each minute of the hour.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();
            int minute=0;
            // First pass: single letters for minutes 0-23. The letter and the minute advance
            // together, and the I/O check moves the letter forward once, so minute 8 gets J. The
            // loop ends when the letter passes Z, with minute at 24.
            for (char letter = 'A'; letter <= 'Z' && minute < 60; minute++, letter++)
            {
                if (letter == 'I' || letter == 'O') letter++; //skip any I's and O's - not valid alpha codes
                codes.Add(new AlphaMinute(minute, letter.ToString()));
            }
            // Second pass: two-letter codes with the inner letter written first. Minute 24 is
            // "AA", 25 is "BA" and 48 is "AB". The minute limit stops it after minute 59, which
            // gets "MB".
            for (char letter1 = 'A'; letter1 <= 'Z' && minute < 60; letter1++)
            {
                if (letter1 == 'I' || letter1 == 'O') letter1++; //skip any I's and O's - not valid alpha codes
                for (char letter2 = 'A'; letter2 <= 'Z' && minute < 60; minute++, letter2++)
                {
                    if (letter2 == 'I' || letter2 == 'O') letter2++; //skip any I's and O's - not valid alpha codes
                    codes.Add(new AlphaMinute(minute, letter2.ToString() + letter1.ToString()));
                }
            }
            return codes;
        }

        #region Interface functions

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaMinute");
            serializer.Write("minute", m_minute);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_minute = serializer.Read("minute", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaDay : ISerializer, IAlphaCode
    {
        private int m_day;
        private string m_code;

        #region Properties
        public int Index { get { return m_day; } set { m_day = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        /// <summary>
        /// Day and month tables report 10 here, against 2 for the letter-based units; their default
        /// codes are three-letter names.
        /// </summary>
        public int MaxLength { get { return 10; } }
        #endregion

        #region Constructors
        public AlphaDay() { }
        public AlphaDay(int day, string code)
        {
            m_day = day;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 7 alpha codes - one for each day of the week.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();
            // Index follows the array order, with 0 for SUN through 6 for SAT.
            String[] Schedule = new String[7] { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
            for (int i = 0; i < Schedule.Length; i++)
                codes.Add(new AlphaDay(i, Schedule[i]));
            return codes;
        }

        #region Interface functions
        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaDay");
            serializer.Write("day", m_day);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // The key names here must stay the same as the ones Save writes above.
            m_day = serializer.Read("day", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaDayOfYear : ISerializer, IAlphaCode
    {
        private int m_dayOfYear;
        private string m_code;

        #region Properties
        public int Index { get { return m_dayOfYear; } set { m_dayOfYear = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        public int MaxLength { get { return 2; } }
        #endregion

        #region Constructors
        public AlphaDayOfYear() { }
        public AlphaDayOfYear(int dayOfYear, string code)
        {
            m_dayOfYear = dayOfYear;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 366 alpha codes - one for each day of the year.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();

            //two-letter groups
            int day = 0;
            // The outer letter comes first, with 24 codes per outer letter. Day 0 is "AA", 23 is
            // "AZ" and 24 is "BA". The day < 366 test in both loops stops partway through a group:
            // A-Q fill 15 full groups (360 codes), and days 360-365 run from "RA" to "RF".
            for (char letter1 = 'A'; letter1 <= 'Z' && day < 366; letter1++)
            {
                if (letter1 == 'I' || letter1 == 'O')
                    letter1++;//skip any I's and O's - not valid alpha codes

                for (char letter2 = 'A'; letter2 <= 'Z' && day < 366; day++, letter2++)
                {
                    if (letter2 == 'I' || letter2 == 'O')
                        letter2++;//skip any I's and O's - not valid alpha codes

                    codes.Add(new AlphaDayOfYear(day, letter1.ToString() + letter2.ToString()));
                }
            }

            return codes;
        }

        #region Interface functions

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaDayOfYear");
            serializer.Write("dayOfYear", m_dayOfYear);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // Reads the same keys that Save writes, and the day index becomes a table position in
            // LoadList.
            m_dayOfYear = serializer.Read("dayOfYear", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaDate : ISerializer, IAlphaCode
    {
        private int m_date;
        private string m_code;

        #region Properties
        public int Index { get { return m_date; } set { m_date = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        public int MaxLength { get { return 2; } }
        #endregion

        #region Constructors
        public AlphaDate() { }
        public AlphaDate(int date, string code)
        {
            m_date = date;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 31 alpha codes - one for each day of the month.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();

            //single letters first, then two-letter groups
            int day = 0;
            for (char letter = 'A'; letter <= 'Z' && day < 31; day++, letter++)
            {
                if (letter == 'I' || letter == 'O') letter++; //skip any I's and O's - not valid alpha codes
                codes.Add(new AlphaDate(day, letter.ToString()));
            }
            // Days 24-30 get two letters with the inner letter first and A second: day 24 is "AA",
            // 25 is "BA", and so on up to day 30, "GA".
            for (char letter1 = 'A'; letter1 <= 'Z' && day < 31; letter1++)
            {
                if (letter1 == 'I' || letter1 == 'O') letter1++; //skip any I's and O's - not valid alpha codes
                for (char letter2 = 'A'; letter2 <= 'Z' && day < 31; day++, letter2++)
                {
                    if (letter2 == 'I' || letter2 == 'O') letter2++; //skip any I's and O's - not valid alpha codes
                    codes.Add(new AlphaDate(day, letter2.ToString() + letter1.ToString()));
                }
            }

            return codes;
        }

        #region Interface functions
        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaDate");
            serializer.Write("date", m_date);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_date = serializer.Read("date", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaWeek : ISerializer, IAlphaCode
    {
        private int m_week;
        private string m_code;

        #region Properties
        public int Index { get { return m_week; } set { m_week = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        public int MaxLength { get { return 2; } }
        #endregion

        #region Constructors
        public AlphaWeek() { }
        public AlphaWeek(int week, string code)
        {
            m_week = week;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 53 alpha codes - one for each week of the year.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();

            //two-letter groups
            int week = 0;
            // The outer letter comes first, giving 53 codes: weeks 0-23 are "AA"-"AZ", 24-47 are
            // "BA"-"BZ", and 48-52 are "CA"-"CE".
            for (char letter1 = 'A'; letter1 <= 'Z' && week < 53; letter1++)
            {
                if (letter1 == 'I' || letter1 == 'O')
                    letter1++;//skip any I's and O's - not valid alpha codes

                for (char letter2 = 'A'; letter2 <= 'Z' && week < 53; week++, letter2++)
                {
                    if (letter2 == 'I' || letter2 == 'O')
                        letter2++;//skip any I's and O's - not valid alpha codes

                    codes.Add(new AlphaWeek(week, letter1.ToString() + letter2.ToString()));

                }
            }

            return codes;
        }

        #region Interface functions
        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaWeek");
            // The week number is written under the key "dayOfYear", and Load reads the same key,
            // so the two must be changed together.
            serializer.Write("dayOfYear", m_week);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_week = serializer.Read("dayOfYear", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaMonth : ISerializer, IAlphaCode
    {
        private int m_month;
        private string m_code;

        #region Properties
        public int Index { get { return m_month; } set { m_month = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        public int MaxLength { get { return 10; } }
        #endregion

        #region Constructors
        public AlphaMonth() { }
        public AlphaMonth(int month, string code)
        {
            m_month = month;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 12 alpha codes for each month of the year.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();
            // Index 0 is JAN through 11 for DEC, so the index is one less than the calendar month
            // number.
            String[] Schedule = new String[12] { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
            for(int i=0;i<Schedule.Length;i++)
            {
                codes.Add(new AlphaMonth(i, Schedule[i]));
            }
            return codes;
        }

        #region Interface functions
        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaMonth");
            serializer.Write("month", m_month);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // Reads back the month index and code under the keys Save writes.
            m_month = serializer.Read("month", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }

    class AlphaYear : ISerializer, IAlphaCode
    {
        private int m_year;
        private string m_code;

        #region Properties
        public int Index { get { return m_year; } set { m_year = value; } }
        public string Code { get { return m_code; } set { m_code = value; } }
        public int MaxLength { get { return 2; } }
        #endregion

        #region Constructors
        public AlphaYear() { }
        public AlphaYear(int year, string code)
        {
            m_year = year;
            m_code = code;
        }
        #endregion

        /// <summary>
        /// Returns 99 alpha codes - one for each year.
        /// </summary>
        /// <returns></returns>
        public List<IAlphaCode> GetDefaultCodes()
        {
            var codes = new List<IAlphaCode>();

            //two-letter groups
            int year = 0;
            // The outer letter comes first, giving 99 codes: years 0-23 start with A, 24-47 with
            // B, 48-71 with C and 72-95 with D, and years 96-98 are "EA", "EB" and "EC".
            for (char letter1 = 'A'; letter1 <= 'Z' && year < 99; letter1++)
            {
                if (letter1 == 'I' || letter1 == 'O')
                    letter1++;//skip any I's and O's - not valid alpha codes

                for (char letter2 = 'A'; letter2 <= 'Z' && year < 99; year++, letter2++)
                {
                    if (letter2 == 'I' || letter2 == 'O')
                        letter2++;//skip any I's and O's - not valid alpha codes

                    codes.Add(new AlphaYear(year, letter1.ToString() + letter2.ToString()));

                }
            }

            return codes;
        }

        #region Interface functions
        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaYear");
            serializer.Write("year", m_year);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // Reads the same keys that Save writes, and the year index becomes a table position in
            // LoadList.
            m_year = serializer.Read("year", -1);
            m_code = serializer.Read("code", "");
        }
        #endregion
    }
}

/*
 * Keeps the program-wide list of active errors and warnings, fed by ErrorEvent messages from the
 * EventManager, and tracks per-line error and warning counts that drive the stack light. A report
 * goes through OnErrorEvent to AddErrorRecord, which skips duplicates, and a clear goes to
 * ClearErrorRecord; each add, clear or promotion of an error or warning type adjusts that line's
 * ErrorCounts and fires an event for the line. Operator-cleared records that carry a firmware code
 * are kept in a second list, so a repeat of that firmware error revives the old record instead of
 * creating a new one. CreateInstance must run before Current returns anything but null, and
 * Shutdown ends the event registration made in the constructor.
 */
using System;
using System.Collections.Generic;

using Tsg.Messaging;

using TIPSSystem.Hardware;

namespace TIPSSystem.Utilities
{
    public class ErrorManager
    {
        /// <summary>
        /// Carries a title and a message, both set once in the constructor and exposed only through
        /// getters.
        /// </summary>
        public class DisplayMessageEvent
        {
            private string m_title;
            private string m_message;

            public string Title { get { return m_title; } }
            public string Message { get { return m_message; } }

            public DisplayMessageEvent(string title, string message)
            {
                m_title = title;
                m_message = message;
            }
        }

        /// <summary>
        /// The single instance, set by CreateInstance.
        /// </summary>
        private static ErrorManager m_errorManger;

        /// <summary>
        /// Active records in the order they were added; the manager also locks on this list object
        /// when it reads or changes it.
        /// </summary>
        private List<ErrorRecord> m_errors;
        /// <summary>
        /// Operator-cleared records whose firmware code was nonzero when cleared, kept so a repeat
        /// of the same report revives them; RemoveClearedErrors purges them by source.
        /// </summary>
        private List<ErrorRecord> m_clearedFirmwareErrors;

        /// <summary>
        /// One ErrorCounts per line, created on first lookup by GetErrorCounts rather than when a
        /// line first reports.
        /// </summary>
        private Dictionary<Guid, ErrorCounts> m_lineErrorCounts;

        /// <summary>
        /// Creates the instance only when none exists, so later calls keep the first one and its
        /// event subscription.
        /// </summary>
        public static void CreateInstance()
        {
            if (m_errorManger == null)
            {
                m_errorManger = new ErrorManager();
            }
        }

        /// <summary>
        /// Returns null until CreateInstance has run.
        /// </summary>
        public static ErrorManager Current
        {
            get
            {
                return m_errorManger;
            }
        }

        /// <summary>
        /// Returns the list object itself, not a copy, so callers see later adds and removals.
        /// </summary>
        public List<ErrorRecord> Errors
        {
            get
            {
                return m_errors;
            }
        }

        /// <summary>
        /// Private so instances come only from CreateInstance; it registers with EventManager
        /// before subscribing OnErrorEvent to ErrorEvent under Guid.Empty.
        /// </summary>
        private ErrorManager()
        {
            m_errors = new List<ErrorRecord>();
            m_clearedFirmwareErrors = new List<ErrorRecord>();

            m_lineErrorCounts = new Dictionary<Guid, ErrorCounts>();

            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ErrorEvent), this, OnErrorEvent);
        }

        /// <summary>
        /// A clear looks up the active record by source and code only, ignoring the firmware code;
        /// when nothing matches, the clear has no effect. Any other event is handed to
        /// AddErrorRecord with all of its fields.
        /// </summary>
        private void OnErrorEvent(object eventData)
        {
            ErrorEvent ee = (ErrorEvent)eventData;
            if (ee.Clear)
            {
                ErrorRecord er = GetErrorRecord(ee.Source, ee.ErrorCode);
                if (er != null)
                {
                    // Setting Action also restamps the record's Time; SysCleared is accepted by
                    // ClearErrorRecord but, unlike OpCleared, never puts the record in the cleared
                    // list.
                    er.Action = ErrorAction.SysCleared;
                    ClearErrorRecord(er);
                    return;
                }
            }
            else
            {
                AddErrorRecord(ee.ErrorCode, ee.FirmwareErrorCode, ee.ErrorType, ee.Source, ee.LineId);
            }
        }

        /// <summary>
        /// Exact match on source, code and firmware code, scanning under the list lock and stopping
        /// at the first hit.
        /// </summary>
        public bool IsErrorReported(string source, int code, uint firmwareErrorCode)
        {
            bool found = false;

            lock (m_errors)
            {
                foreach (ErrorRecord er in m_errors)
                {
                    if (er.Source == source && er.Code == code && er.FirmwareErrorCode == firmwareErrorCode)
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Same exact match as the source overload, but keyed by line instead of source.
        /// </summary>
        public bool IsErrorReported(Guid lineID, int code, uint firmwareErrorCode)
        {
            bool found = false;

            lock (m_errors)
            {
                foreach (ErrorRecord er in m_errors)
                {
                    if (er.LineId == lineID && er.Code == code && er.FirmwareErrorCode == firmwareErrorCode)
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Lets AddErrorRecord treat a remembered operator-cleared firmware error as already known,
        /// so it is not added again as a new record.
        /// </summary>
        private bool IsErrorCleared(string source, int code, uint firmwareErrorCode)
        {
            bool found = false;
            lock (m_clearedFirmwareErrors)
            {
                foreach (ErrorRecord er in m_clearedFirmwareErrors)
                {
                    if (er.Source == source && er.Code == code && er.FirmwareErrorCode == firmwareErrorCode)
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;

        }

        /// <summary>
        /// A new record is made only when the source, code and firmware code triple is in neither
        /// list. Example: reporting source A, code 5, firmware 0 twice adds one record and one
        /// count; the second report reaches the else branch and, with firmware code 0, is ignored.
        /// </summary>
        private void AddErrorRecord(int code, uint firmwareErrorCode, ErrorType type, string source, Guid lineId)
        {
            if (!IsErrorReported(source, code, firmwareErrorCode) && !IsErrorCleared(source, code, firmwareErrorCode))
            {
                ErrorRecord er = new ErrorRecord(code, firmwareErrorCode, type, source, lineId);
                lock (m_errors)
                {
                    m_errors.Add(er);
                }

                // Only these four types move the counts; a record of any other ErrorType is listed
                // but not counted.
                switch (er.ErrorType)
                {
                    case ErrorType.Error:
                    case ErrorType.InkError:
                        IncrementErrorCount(lineId);
                        break;
                    case ErrorType.Warning:
                    case ErrorType.InkWarning:
                        IncrementWarningCount(lineId);
                        break;
                }

                // ErrorAddedEvent gets false for a new or revived record and true for a repeat of
                // a record that is already active.
                EventManager.FireEvent(er.LineId, new ErrorAddedEvent(er, false));
            }
            else // we have the error record, propagate it if in error list or change it's firmware error code if different
            {
                // Repeats with a zero firmware code are dropped here; only nonzero firmware codes
                // refresh an active record or revive a cleared one.
                if (firmwareErrorCode > 0)
                {
                    ErrorRecord er;

                    // see if in error list first
                    er = GetErrorRecord(source, code);
                    // GetErrorRecord matches source and code only, so the first active record with
                    // that pair is updated, whatever firmware code it held.
                    if (er != null)
                    {
                        if (er.FirmwareErrorCode != firmwareErrorCode)
                        {
                            er.FirmwareErrorCode = firmwareErrorCode;
                        }

                        EventManager.FireEvent(er.LineId, new ErrorAddedEvent(er, true));
                    }
                    else
                    {
                        // see if in cleared error list
                        er = GetClearedErrorRecord(source, code);
                        // The revived record keeps its old Action and Time, since
                        // PromoteErrorRecord changes neither.
                        if (er != null)
                        {
                            PromoteErrorRecord(er); // put in error vector
                            EventManager.FireEvent(er.LineId, new ErrorAddedEvent(er, false));
                        }
                        // else ignore
                    }
                }

            } // ignore
        }

        /// <summary>
        /// Returns the first active record with this source and code, or null, ignoring the
        /// firmware code.
        /// </summary>
        private ErrorRecord GetErrorRecord(string source, int code)
        {
            ErrorRecord er = null;
            lock (m_errors)
            {
                foreach (ErrorRecord e in m_errors)
                {
                    if (e.Code == code && e.Source == source)
                    {
                        er = e;
                        break;
                    }
                }
            }

            return er;
        }

        /// <summary>
        /// Same search as GetErrorRecord but over the operator-cleared list.
        /// </summary>
        private ErrorRecord GetClearedErrorRecord(string source, int code)
        {
            ErrorRecord er = null;
            lock (m_clearedFirmwareErrors)
            {
                foreach (ErrorRecord e in m_clearedFirmwareErrors)
                {
                    if (e.Code == code && e.Source == source)
                    {
                        er = e;
                        break;
                    }
                }
            }

            return er;
        }

        /// <summary>
        /// The caller sets Action first; records whose Action is neither OpCleared nor SysCleared
        /// are ignored. An accepted record leaves the active list, its line count drops by one
        /// (never below zero) and ErrorClearedEvent fires for its line.
        /// </summary>
        public void ClearErrorRecord(ErrorRecord record)
        {
            if (record != null)
            {
                if ((record.Action == ErrorAction.OpCleared) || (record.Action == ErrorAction.SysCleared))
                {
                    if (record.Action == ErrorAction.OpCleared)
                    {
                        // Only operator clears with a nonzero firmware code are remembered; a code
                        // of 0 is dropped outright.
                        if (record.FirmwareErrorCode > 0)
                        {
                            lock (m_clearedFirmwareErrors)
                            {
                                m_clearedFirmwareErrors.Add(record);
                            }
                        }
                    }

                    lock (m_errors)
                    {
                        // List.Remove compares with ErrorRecord.Equals, which checks Code, Source
                        // and LineId, so the first record equal on those three fields is the one
                        // removed.
                        m_errors.Remove(record);
                    }

                    switch (record.ErrorType)
                    {
                        case ErrorType.Error:
                        case ErrorType.InkError:
                            DecrementErrorCount(record.LineId);
                            break;
                        case ErrorType.Warning:
                        case ErrorType.InkWarning:
                            DecrementWarningCount(record.LineId);
                            break;
                    }

                    EventManager.FireEvent(record.LineId, new ErrorClearedEvent(record));
                }
            }
        }

        /// <summary>
        /// Moves a record from the cleared list back to the active list and raises its line count;
        /// it is accepted only when its Action is one of the two cleared values.
        /// </summary>
        public void PromoteErrorRecord(ErrorRecord record)
        {
            if (record != null)
            {
                if ((record.Action == ErrorAction.OpCleared) || (record.Action == ErrorAction.SysCleared))
                {
                    lock (m_clearedFirmwareErrors)
                    {
                        m_clearedFirmwareErrors.Remove(record);
                    }

                    lock (m_errors)
                    {
                        m_errors.Add(record);
                    }

                    switch (record.ErrorType)
                    {
                        case ErrorType.Error:
                        case ErrorType.InkError:
                            IncrementErrorCount(record.LineId);
                            break;
                        case ErrorType.Warning:
                        case ErrorType.InkWarning:
                            IncrementWarningCount(record.LineId);
                            break;
                    }

                    EventManager.FireEvent(record.LineId, new ErrorClearedEvent(record));
                }
            }
        }

        /// <summary>
        /// Gets the current error and warning count for the selected Line ID
        /// </summary>
        /// <param name="lineId"></param>
        /// <returns></returns>
        public ErrorCounts GetErrorCounts(Guid lineId)
        {
            // An unknown line gets a new ErrorCounts that is stored before returning, so the
            // result is never null and every lookup leaves an entry behind. The returned object is
            // shared, and its counts are changed outside this lock.
            ErrorCounts counts;
            lock (m_lineErrorCounts)
            {
                if (!m_lineErrorCounts.TryGetValue(lineId, out counts))
                {
                    counts = new ErrorCounts(lineId);
                    m_lineErrorCounts.Add(lineId, counts);
                }
            }

            return counts;
        }

        public bool IsErrorExists(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            return counts.Errors > 0 ? true : false;
        }

        public bool IsWarningExists(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            return counts.Warnings > 0 ? true : false;
        }

        /// <summary>
        /// Scans every line looked up so far and returns false when the dictionary is empty.
        /// </summary>
        public bool IsErrorExists()
        {
            bool errorExists = false;
            lock (m_lineErrorCounts)
            {
                foreach (ErrorCounts counts in m_lineErrorCounts.Values)
                {
                    if (counts.Errors > 0)
                    {
                        errorExists = true;
                        break;
                    }
                }
            }

            return errorExists;
        }

        /// <summary>
        /// Same scan as IsErrorExists, testing the warning count instead.
        /// </summary>
        public bool IsWarningExists()
        {
            bool warningExists = false;
            lock (m_lineErrorCounts)
            {
                foreach (ErrorCounts counts in m_lineErrorCounts.Values)
                {
                    if (counts.Warnings > 0)
                    {
                        warningExists = true;
                        break;
                    }
                }
            }

            return warningExists;
        }

        private void IncrementErrorCount(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            counts.Errors++;
        }

        private void IncrementWarningCount(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            counts.Warnings++;
        }

        private void DecrementErrorCount(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            // Floors at zero: decrementing a count of 0 leaves it at 0.
            if (counts.Errors > 0)
            {
                counts.Errors--;
            }
        }

        private void DecrementWarningCount(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            if (counts.Warnings > 0)
            {
                counts.Warnings--;
            }
        }

        /// <summary>
        /// Remove cleared proc errors for certain controller
        /// </summary>
        /// <param name="source"></param>
        ///
        public void RemoveClearedErrors(string source)
        {
            // Matches are collected first and removed in a second pass, because removing from a
            // List inside its own foreach throws InvalidOperationException. Matching is by prefix,
            // so every cleared record whose Source starts with the given text is removed.
            List<ErrorRecord> toberemoved = new List<ErrorRecord>();
            lock (m_clearedFirmwareErrors)
            {
                foreach (ErrorRecord er in m_clearedFirmwareErrors)
                {
                    if (er.Source.StartsWith(source))
                    {
                        toberemoved.Add(er);
                    }
                }

                foreach (ErrorRecord er in toberemoved)
                {
                    m_clearedFirmwareErrors.Remove(er);
                }
            }
        }

        public void Shutdown()
        {
            // Undoes the EventManager.Register made in the constructor.
            EventManager.Unregister(this);
        }

        /// <summary>
        /// Example: a line with 2 errors and 0 warnings gets red SOLID, alarm OFF and yellow OFF;
        /// with 0 errors and 1 warning it gets red OFF, alarm OFF and yellow SOLID. The alarm
        /// output is turned off in every case.
        /// </summary>
        public void UpdateStackLightForCurrentState(Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);

            StackLightState redState = counts.Errors == 0 ? StackLightState.OFF : StackLightState.SOLID;
            EventManager.FireEvent(lineId, new StackLightControlEvent(lineId, StackLightOutput.RED, redState));
            EventManager.FireEvent(lineId, new StackLightControlEvent(lineId, StackLightOutput.ALARM, StackLightState.OFF));

            StackLightState yellowState = counts.Warnings == 0 ? StackLightState.OFF : StackLightState.SOLID;
            EventManager.FireEvent(lineId, new StackLightControlEvent(lineId, StackLightOutput.YELLOW, yellowState));
        }

        public void ClearSystemErrorsAndWarnings(Guid lineId)
        {
            // Works on a copy because ClearErrorRecord removes from m_errors, which would break a
            // foreach over the live list, and it takes that list's lock itself.
            List<ErrorRecord> errors = new List<ErrorRecord>();
            lock (m_errors)
            {
                errors.AddRange(m_errors);
            }

            foreach (ErrorRecord er in errors)
            {
                if (er.LineId == lineId)
                {
                    // OpCleared rather than SysCleared, so records with a firmware code move to
                    // the cleared list and a repeat report revives them.
                    er.Action = ErrorAction.OpCleared;
                    ClearErrorRecord(er);
                }
            }

            // Runs after the loop so the lights reflect the counts once every record on the line
            // has been cleared.
            UpdateStackLightForCurrentState(lineId);
        }
    }
}

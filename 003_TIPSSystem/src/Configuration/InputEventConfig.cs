/*
 * Describes how one numbered input reacts to its signal edges. It holds an enable flag, a list of
 * actions for the leading edge and one for the trailing edge, optional alert text per edge, and a
 * start/stop button suppression flag. Save stores each action list as comma-separated integer
 * values of InputAction, and Load parses them back, logging and skipping bad entries. Three marker
 * alert strings and matching IDs let ActionToId turn an Alert action into a distinct job start,
 * job stop or clear-errors ID. LineConfig uses those IDs to detect remote start wiring. Input
 * numbers are 1-based and indices 0-based.
 */
using System;
using System.Collections.Generic;
using Tsg.Utilities;
using TIPSSystem.Properties;

namespace TIPSSystem.Configuration
{
    public class InputEventConfig : ISerializer
    {
        /// <summary>
        /// Added to 1, 2 and 3 to form the alert IDs. Because it is large, those IDs cannot collide
        /// with any InputAction value, which runs from 0 to 12.
        /// </summary>
        const int ExtOffset = 0x40000000;

        /// <summary>
        /// ActionToId compares alert text to these strings by exact equality, so a stored alert
        /// text must match every character, including the embedded '\0' and (char)0xFFFF.
        /// </summary>
        public static string StartJobAlert    = string.Format("\0{0}START_JOB{1}{2}", (char)0xFFFF, '\0', (char)0xFFFF);
        public static string StopJobAlert     = string.Format("\0{0}STOP_JOB{1}{2}", (char)0xFFFF, '\0', (char)0xFFFF);
        public static string ClearSystemErrorsAlert = string.Format("\0{0}CLEAR_SYSTEM_ERRORS_ALERT{1}{2}", (char)0xFFFF, '\0', (char)0xFFFF);

        public const int AlertStartJobID = ExtOffset + 1;
        public const int AlertStopJobID = ExtOffset + 2;
        public const int AlertClearSystemErrorsID = ExtOffset + 3;

        /// <summary>
        /// Actions are saved as their integer values, so inserting or reordering members would
        /// change the meaning of existing saved configurations.
        /// </summary>
        public enum InputAction
        {
            #region internal inputs
            NoAction,                               //0
            TriggerOnBoardRip,                      //1
            SendCleaningStationToPark,              //2
            SendCleaningStationToPrint,             //3
            StartCleaningCycle,                     //4
            StartDefaultJob,                        //5
            StopJob,                                //6
            Spit,                                   //7
            Alert,                                  //8
            ClearErrorAndWarningFlags,              //9
            TransitionToAutoSensorMode,             //10
            EnableTransitionToConfiguredSensorMode, //11
            TransitionToConfiguredSensorMode,       //12
            #endregion
        }        

        /// <summary>
        /// The input number is 1-based; InputIndex converts it to a 0-based index.
        /// </summary>
        private int     m_inputNumber;
        private string  m_inputName;
        private bool    m_enable;
        private List<InputAction>  m_leadingEdgeActions;
        private List<InputAction> m_trailingEdgeActions;        
        private string  m_leadingEdgeAlertText;
        private string  m_trailingEdgeAlertText;
        
        public int InputNumber
        {
            get { return m_inputNumber; }
        }

        public int InputIndex
        {
            // For example, input 5 gives index 4.
            get { return NumberToIndex(m_inputNumber); }
        }

        public static int IndexToNumber(int inputIndex)
        {
            return inputIndex + 1;
        }

        public static int NumberToIndex(int inputNumber)
        {
            return inputNumber - 1;
        }

        public bool Enable
        {
            get { return m_enable; }
            set { m_enable = value; }
        }        

        public InputAction[] LeadingEdgeActions
        {
            // ToArray returns a copy, so changes to the returned array do not reach the stored
            // list; use the Add and Clear methods instead.
            get { return m_leadingEdgeActions.ToArray(); }
        }

        public InputAction[] TrailingEdgeActions
        {
            get { return m_trailingEdgeActions.ToArray(); }
        }

        public string LeadingEdgeAlertText
        {
            get { return m_leadingEdgeAlertText; }
            set { m_leadingEdgeAlertText = value; }
        }

        public string TrailingEdgeAlertText
        {
            get { return m_trailingEdgeAlertText; }
            set { m_trailingEdgeAlertText = value; }
        }

        /// <summary>
        /// Init does not touch this flag, so it starts as false. Load sets it from the
        /// "suppressStartStopButton" key.
        /// </summary>
        public bool SuppressStartStopButton { get; set; }

        public InputEventConfig()
        {
            Init();
        }

        /// <summary>
        /// The this() call runs Init first, then the number and name overwrite the "Undefined"
        /// defaults it set.
        /// </summary>
        public InputEventConfig(int inputNumber, string inputName) : this()
        { 
            m_inputNumber = inputNumber;
            m_inputName = inputName;
        }

        private void Init()
        {
            m_inputNumber = 0; 
            m_inputName = "Undefined";
            m_enable = false;
            m_leadingEdgeActions = new List<InputAction>();
            m_trailingEdgeActions = new List<InputAction>();                     
            m_leadingEdgeAlertText = "";
            m_trailingEdgeAlertText = "";
        }

        public string GetInputName()
        {
            string inputName;
            // From index 4 up, the name is generated from the index and the stored name is
            // ignored. Input 5 gives "Input 4" and input 6 gives "Input 5"; inputs 1 to 4 return
            // m_inputName.
            if(InputIndex >= 4)
            {
                inputName = string.Format("Input {0}", InputIndex);
            }
            else
            {
                inputName = m_inputName;
            }
            return inputName;
        }

        public void Save(Serializer serializer)
        {          
            serializer.Write("inputNumber", m_inputNumber);  
            serializer.Write("inputName", m_inputName);
            serializer.Write("enable", m_enable);
            // Example: a list of StopJob then Alert is written as "6,8", and an empty list is
            // written as "".
            string leadingEdgeActionString = GetActionsAsString(m_leadingEdgeActions);
            serializer.Write("leadingEdgeActions", leadingEdgeActionString); 
            string trailingEdgeActionString = GetActionsAsString(m_trailingEdgeActions);
            serializer.Write("trailingEdgeActions", trailingEdgeActionString);                      
            serializer.Write("leadingEdgeAlertText", m_leadingEdgeAlertText);
            serializer.Write("trailingEdgeAlertText", m_trailingEdgeAlertText);
            serializer.Write("suppressStartStopButton", SuppressStartStopButton);
        }
        
        public void Load(Serializer serializer)
        {
            // Every field is overwritten; a missing key falls back to the same value Init would
            // give.
            m_inputNumber = serializer.Read("inputNumber", 0);
            m_inputName = serializer.Read("inputName", "Undefined");
            m_enable = serializer.Read("enable", false);
            string leadingEdgeActionString = serializer.Read("leadingEdgeActions", "");
            SetupActionsList(leadingEdgeActionString, m_leadingEdgeActions);
            string trailingEdgeActionString = serializer.Read("trailingEdgeActions", "");
            SetupActionsList(trailingEdgeActionString, m_trailingEdgeActions);
            m_leadingEdgeAlertText = serializer.Read("leadingEdgeAlertText", "");
            m_trailingEdgeAlertText = serializer.Read("trailingEdgeAlertText", "");
            SuppressStartStopButton = serializer.Read("suppressStartStopButton", false);
        }

        /// <summary>
        /// Joins the integer values of the actions with commas, in list order; duplicates are kept.
        /// </summary>
        private string GetActionsAsString(List<InputAction> actionsList)
        {
            List<string> actionStrList = new List<string>();

            foreach (InputAction action in actionsList)
            {
                actionStrList.Add(((int)action).ToString());
            }
            string actionsString = String.Join(",", actionStrList.ToArray());
            return actionsString;
        }

        /// <summary>
        /// Clears the target list first, so Load replaces any actions already present. Pieces that
        /// are empty after trimming are skipped. "" yields an empty list, and "6,,8" yields StopJob
        /// and Alert.
        /// </summary>
        private void SetupActionsList(string acttionString, List<InputAction> actionsList)
        {
            actionsList.Clear();

            string[] strActionsArray = acttionString.Split(new char[] { ',' });
            foreach (string strAction in strActionsArray)
            {
                try
                {
                    string temp = strAction.Trim();
                    if (temp.Length > 0)
                    {
                        // The cast does not check that the number names an InputAction member, so
                        // "99" is added as (InputAction)99.
                        int actionNumber = Int32.Parse(strAction);
                        actionsList.Add((InputAction)actionNumber);
                    }
                }
                catch (Exception ex)
                {
                    // One bad piece is logged together with the whole string and skipped; the rest
                    // of the list still loads.
                    Logger.AddLog(LogType.Error, "InputEventConfig", "Invalid Action: {0}. {1}", acttionString, ex.Message);
                }
            }
        }
               
        public void ClearActions()
        {
            m_leadingEdgeActions.Clear();
            m_trailingEdgeActions.Clear();
        }

        public void AddLeadingEdgeAction(InputAction action)
        {
            m_leadingEdgeActions.Add(action);
        }
        
        public void AddTrailingEdgeAction(InputAction action)
        {
            m_trailingEdgeActions.Add(action);
        }

        /// <summary>
        /// Returns true when either edge lists the Alert action, no matter what the alert text is.
        /// </summary>
        public bool IsInputSubsriptionRequired()
        { 
            bool returnVal = false;
            if (m_leadingEdgeActions.Contains(InputAction.Alert) || m_trailingEdgeActions.Contains(InputAction.Alert)) returnVal = true;
            
            return returnVal;
        }

        /// <summary>
        /// Maps an action to an integer ID. For Alert, the text picks the ID: StopJobAlert gives
        /// ExtOffset + 2, and any other text gives 8, the plain Alert value. Every other action
        /// returns its own value, so StopJob gives 6 whatever the text.
        /// </summary>
        public static int ActionToId(InputAction action, string alertText)
        {
            if (action == InputAction.Alert)
            {
                if (alertText == StartJobAlert)
                    return AlertStartJobID;
                else if (alertText == StopJobAlert)
                    return AlertStopJobID;
                else if (alertText == ClearSystemErrorsAlert)
                    return AlertClearSystemErrorsID;
                else
                    return (int)InputAction.Alert;
            }
            else
                return (int)action;
        }
    }

}

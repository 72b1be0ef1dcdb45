using System;

using CalbeDor;

namespace CGObjects
{
    /// <summary>
    /// Eine einzelne Lok-Funktion (Licht, Pfuff, etc...)
    /// </summary>
    public class ECoSLokFunction
    {
        /// <summary>
        /// Handlers receive the function ID and the new setting.
        /// </summary>
        public delegate void OnChangedEvent(int id, bool setting);

        private CGCom m_ECoSCom;
        private ECoSLok m_Lok;

        private int m_ID;
        private int m_Symbol;
        private string m_Type;
        private bool m_Setting;

        /// <summary>
        /// The setting starts as false until the first SettingChanged call.
        /// </summary>
        public ECoSLokFunction(CalbeDor.CGCom ecosCom, ECoSLok lok, int id)
        {
            m_ECoSCom = ecosCom;
            m_Lok = lok;
            m_ID = id;
        }

        /// <summary>
        /// Referenz auf die zugehörige Lok
        /// </summary>
        public ECoSLok Lok
        {
            get
            {
                return m_Lok;
            }
        }

        /// <summary>
        /// Eindeutige ID
        /// </summary>
        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        /// <summary>
        /// ID des Symbols
        /// </summary>
        public int Symbol
        {
            get
            {
                return m_Symbol;
            }
            set
            {
                m_Symbol = value;
            }
        }

        /// <summary>
        /// Typ der Funktion
        /// </summary>
        public string Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }

        /// <summary>
        /// Einstellung der Funktion
        /// </summary>
        public bool Setting
        {
            get
            {
                return m_Setting;
            }
            // The value is not stored here. It is only sent to the station, so the getter keeps
            // the old value until SettingChanged reports the change back.
            set
            {
                // The lok's control is taken for this one request and released right after; a
                // control held before stays held.
                bool control = m_Lok.HasControl;
                if (!control)
                {
                    m_Lok.HasControl = true;
                }

                m_ECoSCom.AddRequest(m_Lok.ID, "set", String.Format("func[{0},{1}]", ID, value ? "1" : "0"));

                if (!control)
                {
                    m_Lok.HasControl = false;
                }
            }
        }

        /// <summary>
        /// Informiert dieses Objekt darüber das sich die Einstellung geändert hat
        /// </summary>
        /// <param name="setting">Die neue Einstellung</param>
        public void SettingChanged(bool setting)
        {
            // OnChanged fires only when the value really differs, so repeating the same setting
            // stays silent.
            bool oldSetting = m_Setting;
            m_Setting = setting;

            if (oldSetting != m_Setting)
            {
                if (OnChanged != null)
                {
                    OnChanged(ID, setting);
                }
            }
        }


        /// <summary>
        /// Wird aufgerufen wenn Einstellung von aussen geändert wurde
        /// </summary>
        public event OnChangedEvent OnChanged;
    }
}

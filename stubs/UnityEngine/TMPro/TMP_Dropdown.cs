// Stand-in for TMPro.TMP_Dropdown: option list, selected value and its event; no popup list is built.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public string text;

            public OptionData(string _sText) { text = _sText; }
        }

        private int m_iValue;
        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();


    }
}

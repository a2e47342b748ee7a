// Stand-in for the engine's UI InputField: keeps its text; a change raises onValueChanged, and onEndEdit is a real UnityEvent.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        string content = "";
        OnChangeEvent changed = new OnChangeEvent();
        SubmitEvent endEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged
        {
            get { return changed; }
            set { changed = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return endEdit; }
            set { endEdit = value; }
        }

        public string text
        {
            get { return content; }
            // Stored as given; Unity would drop newlines in single-line fields and apply the
            // character limit.
            set
            {
                string v = value ?? "";
                if (v == content)
                {
                    return;
                }
                content = v;
                changed.Invoke(v);
            }
        }
    }
}

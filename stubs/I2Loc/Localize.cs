// Stand-in for I2 Localization (I2.Loc): the Localize component and the parameters filled into its text.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    // Calls a method by name on a target after each translation.
    public class EventCallback
    {
        public MonoBehaviour Target;
        public string MethodName = string.Empty;

        public bool HasCallback()
        {
            return Target != null && !string.IsNullOrEmpty(MethodName);
        }

        public void Execute()
        {
            if (!HasCallback())
            {
                return;
            }
            MethodInfo method = Target.GetType().GetMethod(MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(Target, null);
            }
        }
    }

    public class Localize : MonoBehaviour
    {
        // The translation being applied; a LocalizeCallBack may change it before it is shown.
        public static string MainTranslation;

        private string _term = string.Empty;
        public EventCallback LocalizeCallBack = new EventCallback();

        public string Term
        {
            get { return _term; }
            set { SetTerm(value); }
        }

        // The secondary term (a font in I2) is not used here.
        public void SetTerm(string primary, string secondary = null)
        {
            if (!string.IsNullOrEmpty(primary))
            {
                _term = primary;
            }
            OnLocalize(true);
        }

        // Sets this object's Text from the term's translation; a missing term leaves the text as it is.
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy))
            {
                return;
            }
            string translation = string.IsNullOrEmpty(_term) ? null : LocalizationManager.GetTermTranslation(_term);
            if (translation == null)
            {
                return;
            }
            MainTranslation = translation;
            LocalizeCallBack.Execute();
            string text = MainTranslation;
            foreach (LocalizationParamsManager parameters in GetComponents<LocalizationParamsManager>())
            {
                text = parameters.ApplyParameters(text);
            }
            Text label = GetComponent<Text>();
            if (label != null)
            {
                label.text = text;
            }
        }

        private void OnEnable()
        {
            LocalizationManager.ActiveLocalizers.Add(this);
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.ActiveLocalizers.Remove(this);
        }
    }

    public class LocalizationParamsManager : MonoBehaviour
    {
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>();

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            _params[ParamName] = ParamValue;
            if (localize)
            {
                Localize localizer = GetComponent<Localize>();
                if (localizer != null)
                {
                    localizer.OnLocalize(true);
                }
            }
        }

        // Replaces each {[NAME]} token with its value.
        internal string ApplyParameters(string text)
        {
            foreach (KeyValuePair<string, string> pair in _params)
            {
                text = text.Replace("{[" + pair.Key + "]}", pair.Value);
            }
            return text;
        }
    }
}

using System;
using System.Collections.Generic;
using Rebar.Config;

namespace Rebar.Analytics
{
    /// <summary>
    /// One analytics event: which services it goes to, its name, the Google-style action, label and
    /// amount, and named parameters. Parameter values may be catalog items; each service formats
    /// them its own way through GetFormattedParameters.
    /// </summary>
    public class EventParameters
    {
        public AnalyticsTarget Target { get; set; }
        public string EventName { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public long? Amount { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        public EventParameters(AnalyticsTarget target, string eventName)
            : this(target, eventName, null, null, null, null)
        {
        }

        public EventParameters(AnalyticsTarget target, string eventName, string action, string label, long? amount, Dictionary<string, object> parameters)
        {
            Target = target;
            EventName = eventName;
            Action = action;
            Label = label;
            Amount = amount;
            Parameters = parameters ?? new Dictionary<string, object>();
        }

        public static EventParameters ToFacebook(string eventName, string key, object value)
        {
            var parameters = new EventParameters(AnalyticsTarget.Facebook, eventName);
            parameters.Add(key, value);
            return parameters;
        }

        public static EventParameters ToGoogle(string eventName, string action, string label, long amount)
        {
            return new EventParameters(AnalyticsTarget.Google, eventName, action, label, amount, null);
        }

        public void Add(string key, object value)
        {
            Parameters[key] = value;
        }

        public object this[string key]
        {
            get { return Parameters[key]; }
            set { Parameters[key] = value; }
        }

        /// <summary>
        /// A copy of Parameters with every catalog item replaced by formatItem's answer.
        /// </summary>
        public Dictionary<string, object> GetFormattedParameters(Func<Item, object> formatItem)
        {
            var formatted = new Dictionary<string, object>();
            if (Parameters == null)
            {
                return formatted;
            }
            foreach (var pair in Parameters)
            {
                var item = pair.Value as Item;
                formatted[pair.Key] = item != null ? formatItem(item) : pair.Value;
            }
            return formatted;
        }
    }
}

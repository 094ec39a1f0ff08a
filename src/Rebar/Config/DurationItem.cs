/*
 * Represents an expirable config item that expires a fixed span after its start date, with the
 * span read in seconds.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Config
{
    public class DurationItem : ExpirableItem
    {
        public TimeSpan Duration;

        public DurationItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
        {
            // 86400 seconds is one day.
            int durationSeconds = dict.GetValueType<int>("duration", 86400);
            Duration = TimeSpan.FromSeconds(durationSeconds);
        }

        public override DateTime CalculateExpirationDate(DateTime startDate)
        {
            return startDate + Duration;
        }
    }
}

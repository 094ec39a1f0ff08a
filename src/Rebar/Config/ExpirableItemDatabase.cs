/*
 * Extends the generic item database so entries of type "duration" become DurationItem objects, but
 * the base factory gets the first chance at every entry.
 */
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Config
{
    public class ExpirableItemDatabase : ItemDatabase<ExpirableItem>
    {
        public ExpirableItemDatabase(List<object> list, ConfigurationFile config) : base(list, config) { }

        protected override ExpirableItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
        {
            ExpirableItem result = base.MakeItem(index, type, dict, config);
            if (result != null)
            {
                return result;
            }
            else if (type == "duration")
            {
                return new DurationItem(dict, index);
            }
            else
            {
                // Unrecognised types yield null instead of throwing.
                return null;
            }
        }
    }
}

/*
 * Shows an array as one editable field per element, each reading and writing its slot by index,
 * and, when a setter is given, adds a button that grows the array by one and reopens the screen on
 * it.
 */
using System;

namespace Rebar.Util.DesignConsole
{
    internal class DesignConsoleArrayEditorScreen : DesignConsoleEditorScreen
    {
        public DesignConsoleArrayEditorScreen(string name, Array data, Type elementType, Action<object> setter)
            : base(name)
        {
            // create a control for each element of the arrray
            for (int i = 0, end = data.Length; i < end; ++i)
            {
                // Copies i so each lambda keeps its own index; capturing the shared loop variable
                // would leave every field using the final value.
                int idx = i;
                AddField(
                    "[" + idx + "]",
                    elementType,
                    () => data.GetValue(idx),
                    value => data.SetValue(value, idx));
            }

            // add size modification button if array is root (i.e. there's a valid setter)
            if (setter != null)
            {
                AddButton("Add Item", parameters =>
                    {
                        // Arrays can't grow in place, so a longer copy is built and handed to the
                        // setter.
                        var resultArray = Array.CreateInstance(elementType, data.Length + 1);
                        Array.Copy(data, resultArray, data.Length);
                        resultArray.SetValue(CreateEmptyInstance(elementType), data.Length);
                        setter(resultArray);

                        // Replaces this screen because its fields stay bound to the old array.
                        parameters.Displayer.PopScreen();
                        parameters.Displayer.PushScreen(new DesignConsoleArrayEditorScreen(name, resultArray, elementType, setter));
                    });
            }
        }
    }
}

/*
 * Declares a Unity component that holds no fields, methods or Unity callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rebar.Util
{
    public class SelectParentOnSelect : MonoBehaviour
    {

    }
}

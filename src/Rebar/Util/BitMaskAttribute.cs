/*
 * Unity property attribute that keeps the Type passed to its constructor in a public field.
 */
using UnityEngine;
using System;

namespace Rebar.Util
{
    public class BitMaskAttribute : PropertyAttribute
    {
        public Type propType;
        public BitMaskAttribute(Type aType)
        {
            propType = aType;
        }
    }
}

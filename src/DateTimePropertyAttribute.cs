/*
 * Marks a field with a Unity PropertyAttribute that carries one fixedTime flag, which is true
 * unless the bool constructor passes false.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class DateTimePropertyAttribute : PropertyAttribute
{
    public bool fixedTime = true;

    public DateTimePropertyAttribute() : this(true)
    { }

    public DateTimePropertyAttribute(bool fixedTime)
    {
        this.fixedTime = fixedTime;
    }
}

/*
 * Marker attribute that only properties can carry; it holds no data.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ExposePropertyAttribute : Attribute
{
    public ExposePropertyAttribute()
    {
    }
}

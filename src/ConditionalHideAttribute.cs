/*
 * An inspector attribute that carries the settings for hiding a member based on another field. It
 * stores the field's name, the value to compare against, an Inverse flag and a HideInInspector
 * flag.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public string SourceField;
    public bool HideInInspector;
    public bool Inverse;
    public object CompareValue;

    public ConditionalHideAttribute(string sourceField, object compareObject, bool inverse = false, bool hideInInspector = true)
    {
        SourceField = sourceField;
        HideInInspector = hideInInspector;
        Inverse = inverse;
        // A null compare object becomes true, the same default the bool constructor uses.
        CompareValue = compareObject == null ? true : compareObject;
    }

    public ConditionalHideAttribute(string sourceField, bool compareValue = true, bool inverse = false, bool hideInInspector = true)
    {
        SourceField = sourceField;
        HideInInspector = hideInInspector;
        Inverse = inverse;
        CompareValue = compareValue;
    }
}

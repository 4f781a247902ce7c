/*
 * Marker attribute, allowed only on fields, that carries no data.
 */
using System;
using Object = UnityEngine.Object;

[AttributeUsage(AttributeTargets.Field)]
public class ObjectRefAttribute : Attribute {
}

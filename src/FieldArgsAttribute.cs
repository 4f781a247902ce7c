/*
 * Field attribute carrying an arbitrary argument list, with a shared empty instance.
 */
using System;
[AttributeUsage(AttributeTargets.Field)]
public class FieldArgsAttribute : Attribute
{
    public static FieldArgsAttribute Empty = new FieldArgsAttribute(Array.Empty<object>());
    public object[] Arguments = new object[0];

    public FieldArgsAttribute(params object[] arguments)
    {
        // Passing an explicit null leaves Arguments null.
        Arguments = arguments;
    }

}

/*
 * Declares an empty marker attribute that can only be placed on classes.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class DoNotSerializePublic : Attribute
{
}

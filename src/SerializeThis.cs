using System;

/// <summary>
/// Marks a field or property, public or not, for the legacy level save.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializeThis : Attribute {}

using System;

/// <summary>
/// Keeps a public field or property out of the legacy level save.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DoNotSerialize : Attribute {}

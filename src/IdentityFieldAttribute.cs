/*
 * Marker attribute for fields, one per field and inherited; it has no members.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class IdentityFieldAttribute : Attribute {
}

/*
 * Declares attribute types that carry nullability, naming and usage hints as metadata. None of
 * them holds logic, so they change nothing at run time; only tools that read the attributes act on
 * them. Each AttributeUsage limits where an attribute may be placed, and the few attributes with
 * properties only store their constructor arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace JALTETOR.Annotations
{
    [AttributeUsage(
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Method | AttributeTargets.Interface |
        AttributeTargets.Class | AttributeTargets.GenericParameter | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    [AttributeUsage(
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Method | AttributeTargets.Interface |
        AttributeTargets.Class | AttributeTargets.GenericParameter | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property |
        AttributeTargets.Method | AttributeTargets.Delegate)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }

    [AttributeUsage(
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property |
        AttributeTargets.Method | AttributeTargets.Delegate)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// Leaves ParameterName null, which the CanBeNull mark on that property allows.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName)
        {
            ParameterName = parameterName;
        }

        [CanBeNull] public string ParameterName { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Chains to the bool constructor with true, so writing the attribute without an argument
        /// gives Required == true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; }
    }

    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Struct |
                    AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    /// AllowMultiple lets one class carry several of these, and the attribute is applied to itself
    /// with typeof(Attribute), marking it as meant for attribute classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        /// <summary>
        /// Returns the type passed to the constructor; no null check is made here despite the
        /// NotNull mark.
        /// </summary>
        [NotNull] public Type BaseType { get; }
    }
}

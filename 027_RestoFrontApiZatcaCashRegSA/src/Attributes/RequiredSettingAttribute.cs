using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Attributes {
    /// <summary>
    /// Marks a setting that must not be empty; Validate checks every public property carrying it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    sealed class RequiredSettingAttribute : Attribute {}
}

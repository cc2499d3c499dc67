using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Attributes {
    /// <summary>
    /// Marks a setting whose value is masked in the logged settings snapshot.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    sealed class SensitiveAttribute : Attribute {}
}

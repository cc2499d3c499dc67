/*
 * Marker attribute with no data, allowed only on properties.
 */
using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Attributes {
    [AttributeUsage(AttributeTargets.Property)]
    sealed class OptionalSettingAttribute : Attribute {}
}

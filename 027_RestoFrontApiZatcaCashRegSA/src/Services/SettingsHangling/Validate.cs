/*
 * Checks SettingsService by reflection over its public instance properties and returns all
 * problems as one text. IsValidConfig first logs a masked snapshot of every setting. It then runs
 * three independent checks (blank required strings, numeric ranges and empty mapping collections)
 * and joins their messages, and each check also logs its own warnings. The result is valid only
 * when no message was produced.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Resto.Front.Api.ZatcaCashRegSA.Attributes;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling
{
    /// <summary>
    /// Performs reflection-based validation of plugin settings against attribute metadata.
    /// </summary>
        internal class Validate
        {
            /// <summary>
            /// These are the exact property types [NumericLimits] may be applied to; nullable
            /// numbers are not in the set.
            /// </summary>
            private static readonly HashSet<Type> NumericTypes = new HashSet<Type>
            {
                typeof(byte), typeof(sbyte), typeof(short), typeof(ushort),
                typeof(int), typeof(uint), typeof(long), typeof(ulong),
                typeof(float), typeof(double), typeof(decimal)
            };

            private readonly SettingsService _settings;
            private readonly ILog _log = PluginContext.Log;

            internal Validate(SettingsService settings) => _settings = settings;

            /// <summary>
            /// Returns true when the settings pass every validation check.
            /// </summary>
            public bool IsValidConfig(out string error)
            {
                _log.StartMethod();

                _log.DebugInfo("Current settings:", BuildLogSafeView());

                var errors = new StringBuilder();

                // Each check runs regardless of earlier failures, so one report lists every
                // problem rather than only the first.
                if (!CheckRequiredSettings(out var requiredError)) errors.Append(requiredError);
                if (!CheckNumericLimits(out var limitsError)) errors.Append(limitsError);
                if (!CheckMappingSettings(out var mappingError)) errors.Append(mappingError);

                error = errors.ToString();
                // Validity is judged from the joined text, which works because every failing path
                // appends a line.
                var valid = error.Length == 0;

                _log.FinishMethod();

                return valid;
            }

            private bool CheckRequiredSettings(out string error)
            {
                var sb = new StringBuilder();
                var valid = true;

                foreach (var property in typeof(SettingsService).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (property.GetCustomAttribute<RequiredSettingAttribute>() == null)
                        continue;

                    string value = null;
                    // A getter that throws, or a value that is not a string, leaves value null and
                    // is reported as empty.
                    try { value = property.GetValue(_settings) as string; } catch { }

                    // A value made only of spaces also fails.
                    if (!string.IsNullOrWhiteSpace(value)) continue;

                    var message = "Required setting '" + property.Name + "' is empty. Check app.config.";
                    _log.DebugWarn(message);
                    sb.AppendLine(message);
                    valid = false;
                }

                error = sb.ToString();
                return valid;
            }

            private bool CheckNumericLimits(out string error)
            {
                var sb = new StringBuilder();
                var valid = true;

                foreach (var property in typeof(SettingsService).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    var limits = property.GetCustomAttribute<NumericLimitsAttribute>();
                    if (limits == null) continue;

                    // A misplaced attribute is not reported as a settings problem. Instead it
                    // throws out of IsValidConfig and out of the SettingsService constructor.
                    if (!NumericTypes.Contains(property.PropertyType))
                        throw new InvalidOperationException(
                            $"[NumericLimits] on '{property.Name}' is not allowed: property type '{property.PropertyType.Name}' is not numeric.");

                    double current;
                    // Values are widened to double for comparison; a failing getter or conversion
                    // is reported and the property is skipped.
                    try { current = Convert.ToDouble(property.GetValue(_settings)); }
                    catch
                    {
                        var unreadable = $"Setting '{property.Name}' could not be read for numeric validation.";
                        _log.DebugWarn(unreadable);
                        sb.AppendLine(unreadable);
                        valid = false;
                        continue;
                    }

                    // Both bounds are inclusive. For FailedOrdersWindowMin with [1, 1440], 1440
                    // passes, and 0 yields "value 0 is out of allowed range [1, 1440]".
                    if (current >= limits.MinValue && current <= limits.MaxValue) continue;

                    var message = $"Setting '{property.Name}' value {current} is out of allowed range [{limits.MinValue}, {limits.MaxValue}].";
                    _log.DebugWarn(message);
                    sb.AppendLine(message);
                    valid = false;
                }

                error = sb.ToString();
                return valid;
            }

            private bool CheckMappingSettings(out string error)
            {
                var sb = new StringBuilder();
                var valid = true;

                // Null and zero-count collections are treated alike; the entries themselves are
                // not inspected.
                if (_settings.PaymentTypes == null || _settings.PaymentTypes.Count == 0)
                {
                    const string message = "Payment types mapping is empty. Check app.config.";
                    _log.DebugWarn(message);
                    sb.AppendLine(message);
                    valid = false;
                }

                if (_settings.TaxMapping == null || _settings.TaxMapping.Count == 0)
                {
                    const string message = "Tax mapping is empty. Check app.config.";
                    _log.DebugWarn(message);
                    sb.AppendLine(message);
                    valid = false;
                }

                error = sb.ToString();
                return valid;
            }

            /// <summary>
            /// Builds a loggable snapshot of the current settings, with [Sensitive] values masked.
            /// </summary>
            private Dictionary<string, object> BuildLogSafeView()
            {
                var view = new Dictionary<string, object>();

                // Covers every public instance property, including derived ones such as
                // PortalType, so each getter also runs here.
                foreach (var property in typeof(SettingsService).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    object value;
                    // A getter that throws shows as <unavailable> instead of aborting the log.
                    try { value = property.GetValue(_settings); }
                    catch { value = "<unavailable>"; }

                    // Masking applies even when the read failed, so a [Sensitive] property is
                    // shown only as ***.
                    view[property.Name] = property.GetCustomAttribute<SensitiveAttribute>() != null
                        ? "***"
                        : value;
                }

                return view;
            }
        }
}

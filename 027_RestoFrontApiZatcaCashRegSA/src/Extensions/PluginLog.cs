/*
 * Formats log lines that carry the calling file, line and member, and writes them to an ILog at
 * Info, Warn or Error level. Caller attributes fill in the location at compile time. Each public
 * method builds the prefix with BaseMessage, appends the text and any JSON-serialized data, and
 * hands the joined string to the chosen ILog method through LogMessage. The overloads without an
 * ILog argument target PluginContext.Log and pass the caller details on explicitly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Resto.Front.Api.ZatcaCashRegSA.Extensions
{
	internal static class PluginLog
	{
		/// <summary>
		/// Leaving the caller parameters unset lets the compiler supply them, and passing them
		/// explicitly overrides that.
		/// </summary>
		public static void StartMethod(this ILog log, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
		{
			log.DebugInfo("Start", functionName: functionName, lineNumber: lineNumber, filename: filename);
		}

		public static void FinishMethod(this ILog log, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
		{
			log.DebugInfo("Finish", functionName: functionName, lineNumber: lineNumber, filename: filename);
		}

		public static void DebugInfo(this ILog log, string text = "", object data = default, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{Serialize(data)}", log.Info);
		}

		public static void DebugWarn(this ILog log, string text = "", object data = default, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{Serialize(data)}", log.Warn);
		}

		public static void DebugError(this ILog log, string text, Exception ex, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
		{
			// A missing inner exception leaves an empty line between the message and the stack
			// trace.
			LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}: ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}", log.Error);
		}

		public static void DebugError(this ILog log, string errorText = "", object data = default, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename), $"{errorText}: ERROR: {errorText}:{Serialize(data)}", log.Error);
		}

		// The same calls on the plug-in's own log (PluginContext.Log), for callers that pass none.
		public static void StartMethod([CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
			=> PluginContext.Log.DebugInfo("Start", functionName: functionName, lineNumber: lineNumber, filename: filename);

		/// <summary>
		/// These wrappers forward functionName, lineNumber and filename explicitly, because
		/// omitting them would log the wrapper's own name and location instead of the caller's.
		/// </summary>
		public static void FinishMethod([CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
			=> PluginContext.Log.DebugInfo("Finish", functionName: functionName, lineNumber: lineNumber, filename: filename);

		public static void DebugInfo(string text, object data = default, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
			=> PluginContext.Log.DebugInfo(text, data, functionName, lineNumber, filename);

		public static void DebugError(string text, Exception ex, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
			=> PluginContext.Log.DebugError(text, ex, functionName, lineNumber, filename);

		public static void DebugError(string errorText, object data = default, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
			=> PluginContext.Log.DebugError(errorText, data, functionName, lineNumber, filename);

		/// <summary>
		/// Null data adds nothing. Otherwise the JSON starts on a new line, so the indented output
		/// sits below the message.
		/// </summary>
		private static string Serialize(object data)
		{
			if (data == null)
			{
				return string.Empty;
			}

			return "\n" + JsonConvert.SerializeObject(data, _jsonSerializerSettings);
		}


		private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
		{
			// A null log method drops the message without writing anything.
			logMethod?.Invoke(baseMessage + " :: " + content);
		}

		private static string BaseMessage(string functionName, long lineNumber, string filename)
		{
			// Path.GetFileName keeps only the file name, so the compile-time directory path does
			// not appear in the log.
			return $"(File: {Path.GetFileName(filename)}, line: {lineNumber}), Function :: {functionName}";
		}

		/// <summary>
		/// Reference loops are skipped instead of throwing, output is indented, and enums are
		/// written by name.
		/// </summary>
		private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			Formatting = Formatting.Indented,
			Converters = new List<JsonConverter> { new StringEnumConverter() }
		};
	}
}

/*
 * Converts objects to JSON strings or to deflate-compressed UTF-8 JSON bytes and back, decodes
 * Base64 text, and wraps a QR payload in cheque markup. ToJsonBinary and FromJsonBinary pair
 * through Compress and Decompress. Their failures are logged and turned into empty or null
 * results, while FromJson logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Extensions
{
	internal static class StringExtension
	{
		private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};

		internal static TResponse FromJson<TResponse>(this string jsonString) where TResponse : class
		{
			try
			{
				return JsonConvert.DeserializeObject<TResponse>(jsonString);
			}
			catch (Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, $"TryDeserialize :: {ex.Message}", ex);
				throw;
			}
		}

		/// <summary>
		/// This is raw deflate with no zlib or gzip header, so the input must come from Compress or
		/// another DeflateStream.
		/// </summary>
		public static byte[] Decompress(byte[] data)
		{
			var compressedStream = new MemoryStream(data);
			var resultStream = new MemoryStream();

			using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
			{
				deflateStream.CopyTo(resultStream);
			}

			return resultStream.ToArray();
		}

		private static byte[] Compress(byte[] data)
		{
			var outputStream = new MemoryStream();
			// The deflate stream is disposed before ToArray so that its final block is flushed
			// into the output.
			using (var deflateStream = new DeflateStream(outputStream, CompressionLevel.Optimal))
			{
				deflateStream.Write(data, 0, data.Length);
			}

			return outputStream.ToArray();
		}

		/// <summary>
		/// Null data or any failure, including a rethrow from FromJson, yields null.
		/// </summary>
		internal static T FromJsonBinary<T>(this byte[] data) where T : class
		{
			T result = null;
			try
			{
				if (data != null)
				{
					var bytes = Decompress(data);
					result = FromJson<T>(Encoding.UTF8.GetString(bytes));
				}
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"FromJsonBinary :: {ex.Message}", ex);
			}

			return result;
		}

		internal static byte[] ToJsonBinary(this object obj)
		{
			var bytes = Encoding.UTF8.GetBytes(ToJson(obj));
			return Compress(bytes);
		}

		/// <summary>
		/// On a serialization error the result is an empty string, which ToJsonBinary then
		/// compresses as it is.
		/// </summary>
		internal static string ToJson(this object obj)
		{
			var result = string.Empty;
			try
			{
				result = JsonConvert.SerializeObject(obj, JsonSerializerSettings);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"ToJson :: {ex.Message}", ex);
			}

			return result;
		}

		public static string FromBase64(this string str)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(str));
		}

		public static XElement GenerateCheque(this string qr)
		{
			PluginLog.StartMethod(PluginContext.Log);
			try
			{
				// Produces <center><qrcode size="large"
				// correction="high">payload</qrcode></center>. Any exception is logged and the
				// method returns null.
				return new XElement("center", new XElement("qrcode",
					new XAttribute("size", "large"),
					new XAttribute("correction", "high"), qr));
			}
			catch (Exception e)
			{
				PluginLog.DebugError(PluginContext.Log, "QRCode can't be decoded", e);
			}
			finally
			{
				PluginLog.FinishMethod(PluginContext.Log);
			}

			return null;
		}
	}
}

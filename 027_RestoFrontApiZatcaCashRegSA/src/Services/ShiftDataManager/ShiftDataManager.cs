/*
 * Keeps one JSON file per cash register in the plugin's data storage directory, named after the
 * device id with "_shift.json" appended. SaveShiftData overwrites the file with the device's
 * current Number and the UTC time of the call, not the shift's opening time. GetShiftData returns
 * null when the file is missing or cannot be parsed; parse failures are logged and not thrown.
 * DeleteShiftData removes the file only if it exists, so repeated calls are harmless. All three
 * methods derive the path the same way.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager
{
    internal class ShiftDataManager : IShiftDataManager
    {
        public void SaveShiftData(ICashRegisterInfo device)
        {
            string fileName = GetFileName(device);
            ShiftData content = new ShiftData
            {
                ShiftNumber = device.Number,
                Date = DateTime.UtcNow
            };
            // Any IO failure here is not caught and reaches the caller.
            File.WriteAllText(fileName, JsonConvert.SerializeObject(content));
        }

        public void DeleteShiftData(ICashRegisterInfo device)
        {
            string fileName = GetFileName(device);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public ShiftData GetShiftData(ICashRegisterInfo device)
        {
            string fileName = GetFileName(device);
            if (File.Exists(fileName))
            {
                try
                {
                    return JsonConvert.DeserializeObject<ShiftData>(File.ReadAllText(fileName));
                }
                catch (Exception ex)
                {
                    PluginLog.DebugError(PluginContext.Log, "Getting shift data error", ex);
                }
            }
            return null;
        }

        private static string GetFileName(ICashRegisterInfo device)
        {
            return Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{device.Id}_shift.json");
        }
    }
}

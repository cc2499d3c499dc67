using Resto.Front.Api.Data.Device;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager
{
    internal interface IShiftDataManager
    {
        void SaveShiftData(ICashRegisterInfo device);
        void DeleteShiftData(ICashRegisterInfo device);
        ShiftData GetShiftData(ICashRegisterInfo device);
    }
}

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement
{
    public interface ICryptoKeyManager
    {
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
    }
}

/*
 * Lets callers reach a record's underlying byte buffer through a single get-only property.
 */
namespace zennoTro.Interfaces
{
    public interface IRecordWithAccessibleBuffer
    {
        byte[] BufferSpace { get; }
    }
}

/*
 * Holds a database file's current and maximum size in megabytes and derives how full the file is.
 */
namespace Resto.Front.Api.ZatcaCashRegSA.DAL;

public record DBFileState
{
    public readonly decimal SizeInMB;
    public readonly decimal MaxSizeInMB;

    public DBFileState(decimal sizeInMB, decimal maxSizeInMB)
    {
        SizeInMB = sizeInMB;
        MaxSizeInMB = maxSizeInMB;
    }

    /// <summary>
    /// For example, 3068.25 of 4091 MB gives 75; a zero maximum throws DivideByZeroException.
    /// </summary>
    public decimal LimitInPercent => (SizeInMB / MaxSizeInMB) * 100;
}

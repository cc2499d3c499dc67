using ZatcaParser.Dtos;

namespace ZatcaParser
{
    /// <summary>Sends one request object to the ZATCA gateway and returns its parsed answer and its errors.</summary>
    public interface IUploader
    {
        (TResponse Result, ErrorResponse Error) SendDirectRequest<TRequest, TResponse>(TRequest request, int? timeOut = null) where TRequest : class where TResponse : class;
    }
}

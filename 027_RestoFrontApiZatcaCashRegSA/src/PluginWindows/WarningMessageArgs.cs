/*
 * Carries the title and message text of a warning.
 */
namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    public class WarningMessageArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}

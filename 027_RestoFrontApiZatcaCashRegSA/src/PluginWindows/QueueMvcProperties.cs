/*
 * Groups a storage context, header text, an uploader and a debug flag (false unless set) into one
 * settable object.
 */
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    public class QueueMvcProperties
    {
        public IZatcaStorage Context { get; set; }
        public string HeaderText { get; set; }
        public IUploader Uploader { get; set; }
        public bool Debug { get; set; } = false;
    }
}

/*
 * Turns text into a PNG image stream. Ordinary text becomes a QR code via QRCoder, while empty
 * input, the marker JANEDOE and ERROR- messages are drawn as plain text instead. DrawText sizes a
 * bitmap to the measured text, and GenerateTestQr supplies random content when the text starts
 * with TEST-. Progress is published through ZatcaNotifyHelpers at start and finish.
 */
using QRCoder;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ZatcaParser
{
    public static class QRCodeHelper
    {
        /// <summary>
        /// Measuring needs a Graphics object, which needs a bitmap, so a 1x1 bitmap is used only to
        /// measure. The real bitmap takes the measured size truncated to whole pixels, and the
        /// caller owns it.
        /// </summary>
        private static Bitmap DrawText(string text, Font font, Color textColor, Color backColor)
        {
            //first, create a dummy bitmap just to get a graphics object
            var img = new Bitmap(1, 1);
            Graphics drawing = Graphics.FromImage(img);
            //measure the string to see how big the image needs to be
            var textSize = drawing.MeasureString(text, font);
            //free up the dummy image and old graphics object
            img.Dispose();
            drawing.Dispose();

            //create a new image of the right size
            img = new Bitmap((int)textSize.Width, (int)textSize.Height);

            drawing = Graphics.FromImage(img);
            //paint the background
            drawing.Clear(backColor);

            //create a brush for the text
            var textBrush = new SolidBrush(textColor);
            drawing.DrawString(text, font, textBrush, 0, 0);
            drawing.Save();
            textBrush.Dispose();
            drawing.Dispose();

            return img;
        }

        private static string GenerateTestQr()
        {
            var rnd = new Random();
            // Next(500, 700) yields 500 to 699 and the loop runs qrLength + 1 times, so the result
            // is 501 to 700 characters drawn from the set below.
            var qrLength = rnd.Next(500, 700);
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz01234567890+/";
            var res = string.Empty;
            for (var idx = 0; idx <= qrLength; idx++)
            {
                var rId = rnd.Next(0, chars.Length);
                res += chars[rId];
            }

            return res;
        }

        public static Stream StringToImageStream(string qrText, string eccLevelStr = "M", int pixelOnPoint = 3, string fontName = "Tahoma")
        {
            ZatcaNotifyHelpers.InfoEventPublish("QRCodeHelper.StringToImageStream :: started.");
            var qrGenerator = new QRCodeGenerator();
            var eccLevel = QRCodeGenerator.ECCLevel.M;
            // Matching is case-insensitive; any string other than L, H or Q keeps the default M.
            switch (eccLevelStr.ToUpper())
            {
                case "L":
                    eccLevel = QRCodeGenerator.ECCLevel.L;
                    break;
                case "H":
                    eccLevel = QRCodeGenerator.ECCLevel.H;
                    break;
                case "Q":
                    eccLevel = QRCodeGenerator.ECCLevel.Q;
                    break;
            }

            // A module size outside 1 to 20 falls back to 3; for example, 0 and 25 both become 3.
            var pixelOnPoints = (pixelOnPoint < 1 || pixelOnPoint > 20) ? 3 : pixelOnPoint;
            var font = new Font(fontName, 10, FontStyle.Bold);
            var bm = new Bitmap(1, 1);
            if (!string.IsNullOrEmpty(qrText))
            {
                // Checks run in order. JANEDOE in any case and empty input give a fixed notice
                // image, an ERROR- prefix draws the message itself, and everything else is
                // encoded.
                if (qrText.ToUpper().Equals("JANEDOE"))
                {
                    //short msg without qr code
                    bm = DrawText("No QR Code. Sorry...", font, Color.Black, Color.White);
                }
                else if (qrText.ToUpper().StartsWith("ERROR-"))
                {
                    //error msg without qr code
                    bm = DrawText(qrText, font, Color.Black, Color.White);
                }
                else
                {
                    if (qrText.ToUpper().StartsWith("TEST-"))
                        qrText = GenerateTestQr();

                    var qrCode = qrGenerator.CreateQrCode(qrText, eccLevel);
                    var qrCodeImage = new QRCode(qrCode);
                    qrCodeImage.GetGraphic(pixelOnPoints);
                    qrCodeImage.GetGraphic(pixelOnPoints, Color.Black, Color.White, false);
                    bm = new Bitmap(qrCodeImage.GetGraphic(pixelOnPoints));
                }
            }
            else
            {
                //short msg without qr code
                bm = DrawText("No QR Code. Sorry...", font, Color.Black, Color.White);
            }

            var ms = new MemoryStream();
            bm.Save(ms, ImageFormat.Png);
            // Rewound so the caller can read the PNG from the start; the caller owns the returned
            // stream.
            ms.Position = 0;
            ZatcaNotifyHelpers.InfoEventPublish("QRCodeHelper.StringToImageStream :: finished.");
            return ms;
        }

    }
}

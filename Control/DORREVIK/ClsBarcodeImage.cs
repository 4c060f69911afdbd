/*
 * Renders text as a QR-code bitmap of the requested pixel size with ZXing, encoding the text as
 * UTF-8 with a one-module margin. Any exception is logged and null returned, so callers must check
 * for null.
 */
using System;
using System.Drawing;
using ZXing;
using ZXing.QrCode;

namespace Control.DORREVIK
{
    /// <summary>
    /// 生成二维码图片
    /// </summary>
    public class ClsBarcodeImage
    {
        /// <summary>
        /// 失败时返回 null
        /// </summary>
        public static Bitmap CreateImage(string text, int width, int height)
        {
            try
            {
                BarcodeWriter writer = new BarcodeWriter();
                writer.Format = BarcodeFormat.QR_CODE;
                writer.Options = new QrCodeEncodingOptions { Width = width, Height = height, CharacterSet = "UTF-8", Margin = 1 };
                return writer.Write(text);
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.LogError(ex);
                return null;
            }
        }
    }
}

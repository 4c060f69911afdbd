/*
 * Fills in the display and bill-type fields of a scan record from its numeric origin type, and
 * keeps the barcode within 100 characters.
 */
using System;

namespace Control.DORREVIK
{
    public class ClsJointScanDataControl 
    {

        /// <summary>
        /// Maps origin types 0 to 3 to localized resource names; any other value gives an empty
        /// string.
        /// </summary>
        public static  string getTypeName(int nOriginType)
        {
            String sVal = string.Empty;
            switch (nOriginType)
            {
                case 0:
                    sVal = BRATENO.Properties.CommResource.rsInputName;
                    break;
                case 1:
                    sVal = BRATENO.Properties.CommResource.rsOutputName;
                    break;
                case 2:
                    sVal = BRATENO.Properties.CommResource.rsTakeStockName;
                    break;
                case 3:
                    sVal = BRATENO.Properties.CommResource.rsOtherName;
                    break;

            }
            return sVal;
        }
        /// <summary>
        /// Type 3 gives the literal "SCAN", while 0 to 2 read bill types from application settings;
        /// any other value gives an empty string.
        /// </summary>
        public static string getBillName(int nOriginType)
        {
            String sVal = string.Empty;
            switch (nOriginType)
            {
                case 3:
                    sVal = "SCAN";
                    break;
                case 0:
                    sVal = BRATENO.Properties.Settings.Default.ssINBillType;
                    break;
                case 1:
                    sVal = BRATENO.Properties.Settings.Default.ssOUTBillType;
                    break;
                case 2:
                    sVal = BRATENO.Properties.Settings.Default.ssTSBillType;
                    break;

            }
            return sVal;
        }
        /// <summary>
        /// Derives both type fields from nOriginType. A barcode over 100 characters is first kept
        /// whole in cRemark3 and then cut to its first 100 characters, so a 130-character barcode
        /// keeps characters 0 to 99.
        /// </summary>
        public static void update(Entity.STK.ClsScanInfo objScanInfo)
        {
            objScanInfo.nType = getTypeName(objScanInfo.nOriginType);
            objScanInfo.nSubType = getBillName(objScanInfo.nOriginType);
            if (objScanInfo.cBarcode.Length > 100)
            {
                objScanInfo.cRemark3 = objScanInfo.cBarcode;
                objScanInfo.cBarcode = objScanInfo.cBarcode.Substring(0, 100);
            }
        }
    }
}

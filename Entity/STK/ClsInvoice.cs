/*
 * Invoice title data that GetInvoiceTitle4 fills by deserializing the service's JSON reply into
 * these public fields.
 */
namespace Entity.STK
{
    public class ClsInvoice
    {
     

        public long errcode = 0;
        public string errmsg;
        public long title_type = 0;
        public string title;
        public string tax_no;
        public string addr;
        public string phone;
        public string bank_type;
        public string bank_no;




    }
}

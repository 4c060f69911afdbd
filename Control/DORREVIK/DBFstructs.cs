/*
 * Two plain data structs carry field descriptors and header values as public members, with no
 * methods or validation.
 */
namespace Control.DORREVIK
{
    public struct DBF
    {
        public string name;
        public byte type;
        public int addr;
        public byte width;
        public byte deC;
        public string value;
    }

    public struct DBFstr
    {
        public byte DBF3;
        public byte date_n;
        public byte date_y;
        public byte date_r;
        public int reCord; // записи
        public int field_num;// количество полей
        public short ldb;// длина строки
        public short lrd;// длина реквизита
        /// <summary>
        /// The struct's default value leaves this array null until some code assigns it.
        /// </summary>
        public byte[] nul; // reservation
    }
}

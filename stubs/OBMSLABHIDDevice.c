/* Stand-in for the USB HID library OBMSLABHIDDevice.dll: a Linux library that plays the handheld
 * on the other end of the cable. Files and data sent down are written into the folder named by
 * HANDHELD_USB_DIR (no folder set: AttemptConnection fails); uploads hand back the records of the
 * text file named by HANDHELD_USB_RECORDS, one line each:
 * barcode,qty,price,type,channel,bill,selfid,lot,stock,comrade,machine,operator (trailing fields optional). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>

static int connected;
static char pending[64] = "DATA";
static unsigned char reply[256];
static int replylen;
static FILE *records;
static int serial;
static int layout9800;

static const char *dir(void)
{
    return getenv("HANDHELD_USB_DIR");
}

/* the program joins its paths with '\\' (MONO_IOMAP maps them for managed code only) */
static const char *unixpath(const char *filename)
{
    static char p[1024];
    char *c;
    snprintf(p, sizeof p, "%s", filename);
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static int copyto(const char *filename, const char *name)
{
    char path[1024], buf[4096];
    filename = unixpath(filename);
    const char *base = strrchr(filename, '/');
    FILE *in, *out;
    size_t n;
    if (!connected || !dir()) return -1;
    if (!name) name = base ? base + 1 : filename;
    snprintf(path, sizeof path, "%s/%s", dir(), name);
    in = fopen(filename, "rb");
    if (!in) return -1;
    out = fopen(path, "wb");
    if (!out) { fclose(in); return -1; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    return 0;
}

static void logcmd(const char *what, const char *arg, int cmd)
{
    char path[1024];
    FILE *f;
    snprintf(path, sizeof path, "%s/commands.log", dir());
    f = fopen(path, "a");
    if (f) { fprintf(f, "%s %s %d\n", what, arg, cmd); fclose(f); }
}

void USB_Close(void) { connected = 0; }

int AttemptConnection(void)
{
    if (!dir() || !*dir()) return -1;
    mkdir(dir(), 0777);
    connected = 1;
    return 0;
}

int DownloadCMD(const char *filename, unsigned char cmd)
{
    struct stat st;
    if (!connected) return -1;
    if (stat(unixpath(filename), &st) != 0 || st.st_size == 0) return -2;
    logcmd("DownloadCMD", filename, cmd);
    return 0;
}

int ItemDownloadCMD(const char *f) { return DownloadCMD(f, 1); }
int IndexDownloadCMD(const char *f) { return DownloadCMD(f, 4); }
int LotDownloadCMD(const char *f) { return DownloadCMD(f, 5); }
int BillDataDownloadCMD(const char *f) { return DownloadCMD(f, 0x9E); }
int FIREDownloadCMD(const char *f) { return DownloadCMD(f, 146); }

int Transferfile(const char *filename) { return copyto(filename, NULL); }

/* length -1 asks the handheld for something; 33 is its program version */
int DownloadDATA(int length, unsigned char cmd)
{
    static const char ver[] = "OBMSLABHIDDevice stand-in 1.0";
    if (!connected) return -1;
    snprintf(pending, sizeof pending, "DATA%d", cmd);
    if (length < 0 && cmd == 33) {
        memset(reply, 0, sizeof reply);
        reply[0] = 1;
        reply[2] = cmd;
        reply[3] = sizeof ver - 1;
        memcpy(reply + 4, ver, sizeof ver - 1);
        replylen = 4 + sizeof ver - 1;
    }
    logcmd("DownloadDATA", pending, length);
    return 0;
}

int DownloadDATABILL(int length) { return DownloadDATA(length, 0x9E); }
int DownloadDATAMACHINE(int length) { return DownloadDATA(length, 0x9F); }
int DownloadDATACOMPANY(int length) { return DownloadDATA(length, 0xA0); }

int TransmitToDevice(const unsigned char *data, int n)
{
    char path[1024];
    FILE *f;
    if (!connected) return -1;
    snprintf(path, sizeof path, "%s/%s.dat", dir(), pending);
    f = fopen(path, "wb");
    if (!f) return -1;
    fwrite(data, 1, n, f);
    fclose(f);
    return 0;
}

static int startupload(int is9800)
{
    const char *file = getenv("HANDHELD_USB_RECORDS");
    if (!connected) return -1;
    if (records) fclose(records);
    records = file ? fopen(file, "r") : NULL;
    serial = 0;
    layout9800 = is9800;
    return 0;
}

int ItemUploadCMD(void) { return startupload(0); }
int UploadCMD(unsigned char cmd) { return startupload(cmd == 147); }

static unsigned char bcd(int v) { return (unsigned char)((v / 10) * 16 + v % 10); }

static void put32(unsigned char *p, double v)
{
    unsigned int n = (unsigned int)(v * 100 + (v < 0 ? -0.5 : 0.5));
    p[0] = n >> 24; p[1] = n >> 16; p[2] = n >> 8; p[3] = n;
}

/* one record in the USB layout: 01 00 03 channel, then type, lengths, serial, time, price, qty, texts */
static int nextrecord(unsigned char *b)
{
    char line[1024], *f[12], *p;
    int n = 0, i, pos, nlen, order787[8] = {0, 6, 7, 5, 8, 9, 10, 11}, order9800[5] = {0, 6, 7, 5, 10};
    int *order;
    time_t t = time(NULL);
    struct tm *tm = localtime(&t);
    unsigned char *h;
    do {
        if (!records || !fgets(line, sizeof line, records)) return 0;
        line[strcspn(line, "\r\n")] = 0;
    } while (!*line || *line == '#');
    for (i = 0; i < 12; i++) f[i] = "";
    for (p = line; n < 12; ) {
        f[n++] = p;
        p = strchr(p, ',');
        if (!p) break;
        *p++ = 0;
    }
    memset(b, 0, 1024);
    b[0] = 1;
    b[2] = 3;
    b[3] = atoi(f[4]);
    b[4] = atoi(f[3]);
    serial++;
    order = layout9800 ? order9800 : order787;
    nlen = layout9800 ? 5 : 8;
    h = b + 6 + nlen;                 /* after the lengths, one byte: 9800 flags, 787 unused */
    h[0] = serial >> 8; h[1] = serial;
    h[2] = bcd(tm->tm_year % 100); h[3] = bcd(tm->tm_mon + 1); h[4] = bcd(tm->tm_mday);
    h[5] = bcd(tm->tm_hour); h[6] = bcd(tm->tm_min); h[7] = bcd(tm->tm_sec);
    h += 8;
    if (!layout9800) h += 2;          /* 787: end flag (0 = last) and an unused byte */
    put32(h, atof(f[2]));
    put32(h + 4, atof(f[1]));
    pos = h + 8 - b;
    for (i = 0; i < nlen; i++) {
        int len = strlen(f[order[i]]);
        if (len > 63) len = 63;
        b[5 + i] = len;
        memcpy(b + pos, f[order[i]], len);
        pos += len;
    }
    return pos;
}

int ListenerPOS(unsigned char *data, int serialpos)
{
    layout9800 = serialpos == 11;
    return nextrecord(data);
}

int Listener(unsigned char *data) { return nextrecord(data); }
int Listener2(unsigned char *data) { return nextrecord(data); }

int ListenerUSBCMD(unsigned char *data)
{
    int n = replylen;
    memcpy(data, reply, n);
    replylen = 0;
    return n;
}

static int importtext(const char *filename, unsigned char cmd)
{
    char name[64];
    snprintf(name, sizeof name, "IMPORT%d.txt", cmd);
    return copyto(filename, name);
}

int ImportTextBase(const char *f, int hastitle, const char *sep, unsigned char cmd) { return importtext(f, cmd); }
int ImportTextBill(const char *f, int hastitle, const char *sep, unsigned char cmd, unsigned char bill) { return importtext(f, cmd); }
int ImportTextCMDX7(const char *f, int hastitle, const char *sep, unsigned char item, unsigned char indx) { return importtext(f, item); }

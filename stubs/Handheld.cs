// Stand-in for a handheld terminal (and, over a serial line, for the 433M receiver): a console
// program that builds its frames from a text file of scan records every time, one record a line:
// barcode,qty,price,type,channel,bill,selfid,lot,stock,comrade,machine,operator (trailing fields optional).
//   mono Handheld.exe tcp HOST PORT RECORDS [--layout 787|9800] [--posid N] [--resend]
//   mono Handheld.exe query HOST PORT BARCODE [--posid N]
//   mono Handheld.exe serial PTY RECORDS [--layout 787|9800]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Handheld
{
    class Program
    {
        static bool is9800;
        static int posid = 1;
        static bool resend;

        static int Main(string[] args)
        {
            List<string> a = new List<string>(args);
            for (int i = a.Count - 2; i >= 0; i--)
            {
                if (a[i] == "--layout") { is9800 = a[i + 1] == "9800"; a.RemoveRange(i, 2); }
                else if (a[i] == "--posid") { posid = int.Parse(a[i + 1]); a.RemoveRange(i, 2); }
            }
            resend = a.Remove("--resend");
            if (a.Count == 4 && a[0] == "tcp")
                return Upload(a[1], int.Parse(a[2]), a[3]);
            if (a.Count == 4 && a[0] == "query")
                return Query(a[1], int.Parse(a[2]), a[3]);
            if (a.Count == 3 && a[0] == "serial")
                return Serial(a[1], a[2]);
            Console.WriteLine("用法: tcp HOST PORT RECORDS | query HOST PORT BARCODE | serial PTY RECORDS  [--layout 787|9800] [--posid N] [--resend]");
            return 2;
        }

        static string Hex(byte[] b, int n)
        {
            return BitConverter.ToString(b, 0, n).Replace("-", " ");
        }

        /// <summary>
        /// 一条记录从类型字节起的部分：类型、长度表、流水号、BCD时间、单价、数量、文字
        /// </summary>
        static byte[] RecordBody(string line, int serial)
        {
            string[] f = new string[12];
            string[] parts = line.Split(',');
            for (int i = 0; i < f.Length; i++)
                f[i] = i < parts.Length ? parts[i].Trim() : string.Empty;
            int[] order = is9800 ? new int[] { 0, 6, 7, 5, 10 } : new int[] { 0, 6, 7, 5, 8, 9, 10, 11 };
            List<byte> b = new List<byte>();
            b.Add(byte.Parse(f[3] == string.Empty ? "0" : f[3]));
            List<byte> text = new List<byte>();
            foreach (int k in order)
            {
                byte[] s = Encoding.UTF8.GetBytes(f[k]);
                if (s.Length > 63)
                    Array.Resize(ref s, 63);
                b.Add((byte)s.Length);
                text.AddRange(s);
            }
            // 9800: 标志字节；787: 不用的一字节
            b.Add(0);
            b.Add((byte)(serial >> 8));
            b.Add((byte)serial);
            string t = DateTime.Now.ToString("yyMMddHHmmss");
            for (int i = 0; i < t.Length; i += 2)
                b.Add((byte)((t[i] - '0') << 4 | (t[i + 1] - '0')));
            // 787: 结束标志(0 = 最后一条)和不用的一字节
            if (!is9800)
            {
                b.Add(0);
                b.Add(0);
            }
            Put32(b, f[2]);
            Put32(b, f[1]);
            b.AddRange(text);
            return b.ToArray();
        }

        static void Put32(List<byte> b, string value)
        {
            int n = (int)Math.Round(double.Parse(value == string.Empty ? "0" : value, System.Globalization.CultureInfo.InvariantCulture) * 100);
            b.Add((byte)(n >> 24));
            b.Add((byte)(n >> 16));
            b.Add((byte)(n >> 8));
            b.Add((byte)n);
        }

        static List<string> ReadRecords(string file)
        {
            List<string> lines = new List<string>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    lines.Add(line);
            }
            return lines;
        }

        static int Channel(string line)
        {
            string[] parts = line.Split(',');
            return parts.Length > 4 && parts[4].Trim().Length > 0 ? int.Parse(parts[4]) : 1;
        }

        #region WIFI (TCP)
        /// <summary>
        /// 9B 命令 长度(2) 包序号(2) 终端号(2) 数据 异或校验
        /// </summary>
        static byte[] WifiFrame(byte command, int serial, byte[] payload)
        {
            byte[] f = new byte[payload.Length + 9];
            f[0] = 0x9B;
            f[1] = command;
            f[2] = (byte)(payload.Length >> 8);
            f[3] = (byte)payload.Length;
            f[4] = (byte)(serial >> 8);
            f[5] = (byte)serial;
            f[6] = (byte)(posid >> 8);
            f[7] = (byte)posid;
            payload.CopyTo(f, 8);
            byte x = 0;
            for (int i = 0; i < f.Length - 1; i++)
                x ^= f[i];
            f[f.Length - 1] = x == 0x9B ? (byte)185 : x;
            return f;
        }

        static byte[] ReadReply(NetworkStream s)
        {
            byte[] head = ReadExactly(s, 6);
            int len = head[4] * 256 + head[5];
            byte[] f = new byte[len];
            head.CopyTo(f, 0);
            ReadExactly(s, len - 6).CopyTo(f, 6);
            return f;
        }

        static byte[] ReadExactly(NetworkStream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = s.Read(b, got, n - got);
                if (r == 0) throw new IOException("连接已关闭");
                got += r;
            }
            return b;
        }

        /// <summary>
        /// 包序号存在记录文件旁，像盘点机一样不重复
        /// </summary>
        static int NextSerial(string file)
        {
            string path = file + ".serial";
            int serial = File.Exists(path) ? int.Parse(File.ReadAllText(path).Trim()) : 0;
            serial = serial % 65535 + 1;
            File.WriteAllText(path, serial.ToString());
            return serial;
        }

        static int Upload(string host, int port, string file)
        {
            List<string> lines = ReadRecords(file);
            using (TcpClient client = new TcpClient(host, port))
            {
                NetworkStream s = client.GetStream();
                int record = 0;
                while (record < lines.Count)
                {
                    // 一包最多放 1000 字节记录，第一字节是记录数
                    List<byte> payload = new List<byte>();
                    payload.Add(0);
                    while (record < lines.Count && payload[0] < 255)
                    {
                        byte[] body = RecordBody(lines[record], record + 1);
                        if (payload.Count > 1 && payload.Count + body.Length + 2 > 1000)
                            break;
                        payload.Add(3);
                        payload.Add((byte)Channel(lines[record]));
                        payload.AddRange(body);
                        payload[0]++;
                        record++;
                    }
                    byte[] frame = WifiFrame(1, NextSerial(file), payload.ToArray());
                    for (int i = 0; i < (resend ? 2 : 1); i++)
                    {
                        s.Write(frame, 0, frame.Length);
                        Console.WriteLine("发送 " + payload[0] + " 条记录: " + Hex(frame, frame.Length));
                        byte[] reply = ReadReply(s);
                        Console.WriteLine("回复: " + Hex(reply, reply.Length));
                    }
                }
            }
            return 0;
        }

        static int Query(string host, int port, string barcode)
        {
            // 查询内容与串口查询帧从第2字节起相同：通道 0 02 类型 序号 包标识 单号长 条码长 自编码长 0 文字
            byte[] code = Encoding.UTF8.GetBytes(barcode);
            List<byte> payload = new List<byte>(new byte[] { (byte)posid, 0, 2, 17, 1, 0, 0, (byte)code.Length, 0, 0 });
            payload.AddRange(code);
            using (TcpClient client = new TcpClient(host, port))
            {
                NetworkStream s = client.GetStream();
                byte[] frame = WifiFrame(2, (int)(DateTime.Now.Ticks / 10000000 % 65535) + 1, payload.ToArray());
                s.Write(frame, 0, frame.Length);
                Console.WriteLine("查询 " + barcode + ": " + Hex(frame, frame.Length));
                while (true)
                {
                    // FD FA 终端号 序号 长度(2) 命令 类型 包号(2) 数据 校验(2)；不满 1000 字节的包是最后一包
                    byte[] reply = ReadReply(s);
                    int n = reply.Length - 12;
                    Console.WriteLine("包 " + (reply[8] * 256 + reply[9]) + ", " + n + " 字节: " + Hex(reply, reply.Length));
                    StringBuilder text = new StringBuilder();
                    foreach (string part in Encoding.UTF8.GetString(reply, 10, n).Split('\0', '\t'))
                    {
                        string t = part.Substring(Math.Max(0, part.LastIndexOfAny(new char[] { '\uFFFD', '\u0001', '\u0002', '\u0003', '\u0004', '\u0005', '\u0006', '\u0007', '\u000E' }) + 1));
                        if (t.Length > 0)
                            text.Append(t).Append(" | ");
                    }
                    Console.WriteLine("文字: " + text);
                    if (n < 1000)
                        break;
                }
            }
            return 0;
        }
        #endregion

        #region 433M 接收器 (串口)
        static FileStream line;
        static AutoResetEvent acked = new AutoResetEvent(false);
        static ManualResetEvent opened = new ManualResetEvent(false);
        static ManualResetEvent closed = new ManualResetEvent(false);
        static int receiverNo = 1;
        static List<byte> terminals = new List<byte>();

        static void Send(byte[] b)
        {
            line.Write(b, 0, b.Length);
            line.Flush();
        }

        static void ReadLine()
        {
            byte[] buf = new byte[1024];
            int n = 0;
            while (true)
            {
                int r = line.Read(buf, n, buf.Length - n);
                if (r <= 0)
                    return;
                n += r;
                int used = 0;
                while (n - used >= 3)
                {
                    if (buf[used] != 0xFD)
                    {
                        used++;
                        continue;
                    }
                    if (buf[used + 1] == 0xFC && (buf[used + 2] == 1 || buf[used + 2] == 3 || buf[used + 2] == 4))
                    {
                        if (n - used < 5)
                            break;
                        Register(buf[used + 2], buf[used + 3] * 256 + buf[used + 4]);
                        used += 5;
                    }
                    else if (buf[used + 1] == 0xFC)
                    {
                        // 开始码和结束码原样回答
                        byte code = buf[used + 2];
                        Send(new byte[] { 0xFD, 0xFC, code });
                        Console.WriteLine(code == 0xFF ? "收到开始码 FD FC FF，已回答" : "收到结束码 FD FC " + code.ToString("X2") + "，已回答");
                        if (code == 0xFF) opened.Set();
                        if (code == 0x00) closed.Set();
                        used += 3;
                    }
                    else if (buf[used + 1] == 0xFA && n - used >= 4)
                    {
                        Console.WriteLine("PC 回复: " + Hex(new byte[] { buf[used], buf[used + 1], buf[used + 2], buf[used + 3] }, 4));
                        acked.Set();
                        used += 4;
                    }
                    else if (buf[used + 1] == 0xFA)
                        break;
                    else
                        used++;
                }
                Array.Copy(buf, used, buf, 0, n - used);
                n -= used;
            }
        }

        /// <summary>
        /// 接收器设置：01 设接收器号，03 登记、04 注销终端；号为 0 时只查询。回答当前接收器号或终端表(以 0 结尾)
        /// </summary>
        static void Register(byte code, int number)
        {
            List<byte> reply = new List<byte>(new byte[] { 0xFD, 0xFC, code });
            if (code == 1)
            {
                if (number > 0)
                    receiverNo = number;
                reply.Add((byte)(receiverNo >> 8));
                reply.Add((byte)receiverNo);
                Console.WriteLine("接收器号 " + receiverNo);
            }
            else
            {
                if (code == 3 && number > 0 && number < 256 && !terminals.Contains((byte)number))
                    terminals.Add((byte)number);
                if (code == 4)
                    terminals.Remove((byte)number);
                reply.AddRange(terminals);
                reply.Add(0);
                Console.WriteLine("终端 " + string.Join(",", terminals));
            }
            Send(reply.ToArray());
        }

        static int Serial(string pty, string file)
        {
            List<string> lines = ReadRecords(file);
            line = new FileStream(pty, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Thread reader = new Thread(ReadLine);
            reader.IsBackground = true;
            reader.Start();
            Console.WriteLine("等待 PC 的开始码...");
            opened.WaitOne();
            Thread.Sleep(1500);
            for (int i = 0; i < lines.Count; i++)
            {
                // FD FA 通道 校验位置 01 记录 校验和(2)
                byte[] body = RecordBody(lines[i], i + 1);
                byte[] f = new byte[body.Length + 7];
                f[0] = 0xFD;
                f[1] = 0xFA;
                f[2] = (byte)Channel(lines[i]);
                f[3] = (byte)(f.Length - 2);
                f[4] = 1;
                body.CopyTo(f, 5);
                int sum = 0;
                for (int k = 2; k < f.Length - 2; k++)
                    sum += f[k];
                f[f.Length - 2] = (byte)((sum % 65536) >> 8);
                f[f.Length - 1] = (byte)sum;
                Send(f);
                Console.WriteLine("发送记录 " + (i + 1) + ": " + Hex(f, f.Length));
                if (!acked.WaitOne(3000))
                    Console.WriteLine("PC 没有回复");
            }
            Console.WriteLine("记录已发完，等待 PC 的结束码...");
            closed.WaitOne();
            return 0;
        }
        #endregion
    }
}

using System;
using System.Net.Sockets;

using System.Collections.Generic;

namespace Control.DORREVIK
{
    /// <summary>
    /// 上下文共享池，一定要确保参数与应用是足够的大 
    /// </summary>
    internal sealed class IoContextPool
    {

        /// <summary>
        /// 共享池
        /// </summary>
        private List<SocketAsyncEventArgs> pool;

        /// <summary>
        /// IP池
        /// </summary>
        private string[] poolIP;

        /// <summary>
        /// 共享池最大限度
        /// </summary>
        private int capacity;

        /// <summary>
        /// 栈的边界
        /// </summary>
        private int boundary;

        public void clear()
        {
            // Setting boundary to zero makes PopX return null until PushX raises it again. The
            // list entries themselves stay in place.
            this.boundary = 0;
            for (var i = 0; i < this.poolIP.Length; i++)
                this.poolIP[i] = "0.0.0.0";
        }
        //创建桶
        internal IoContextPool(int capacity)
        {
            // The constructor argument only presizes the list, and Count starts at 0. Add must
            // fill the entries before any index into pool can succeed.
            this.pool = new List<SocketAsyncEventArgs>(capacity);
            this.poolIP = new string[capacity];
            for (var i = 0; i < this.poolIP.Length; i++)
                this.poolIP[i] = "0.0.0.0";
            this.boundary = 0;
            this.capacity = capacity;
        }

        /// <summary>
        /// 获取地址的位置
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        internal int getContextIndex(string ip)
        {
            // This is an exact string match on the IP slots, and it returns -1 when the IP is not
            // present.
            return Array.IndexOf(poolIP, ip);
        }

        /// <summary>
        /// 获取SocketAsyncEventArgs
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal SocketAsyncEventArgs getContext(int index)
        {
            return pool[index];
        }

        /// <summary>
        /// 根据索引获取SocketAsyncEventArgs
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal SocketAsyncEventArgs getContext(ref int index, string ip)
        {
            if (index < 0)
            {
                var new_index = Array.IndexOf(poolIP, "0.0.0.0");
                // 空间不足
                if (new_index < 0)
                {
                    index = new_index;
                    return null;
                }
                else
                {
                    index = new_index;
                    poolIP[new_index] = ip;
                    return pool[new_index];
                }
            }
            else
            {
                // A known index is returned directly, without comparing its slot to ip.
                return pool[index];
            }
        }

        /// <summary>
        /// 释放SocketAsyncEventArgs
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal bool FreeContext(int index, string ip)
        {
            // With a negative index, the slot is found by ip, and the Socket held in its UserToken
            // is shut down and closed before the slot is freed. The method returns false only when
            // ip is not found.
            if (index < 0)
            {
                var oldindex = Array.IndexOf(poolIP, ip);
                // 不存在
                if (oldindex < 0)
                {
                    return false;
                }
                var arg = pool[oldindex];
                var socket = arg.UserToken as Socket;
                try
                {
                    // 先关闭，后不报错
                    socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                }
                catch (Exception)
                {

                }
                finally
                {
                    socket.Close();
                }
                
                poolIP[oldindex] = "0.0.0.0";
            }
            else
            {
                // With a known index, only the slot is marked free, and its socket is left open.
                poolIP[index] = "0.0.0.0";
            }
            return true;
        }

        /// <summary>
        /// 释放SocketAsyncEventArgs
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal int FreeContext(string ip,string ip2)
        {
            int n = 0;
            for (var i = 0; i < this.poolIP.Length; i++)
            {
                if (poolIP[i].Equals("0.0.0.0"))
                {
                    continue;
                }
                if (poolIP[i].Equals(ip))
                {
                    continue;
                }

                if (poolIP[i].IndexOf(ip2) >= 0)
                {
                    SocketAsyncEventArgs arg = pool[i];
                    // The outer catch keeps a failure on one slot from stopping the loop over the
                    // rest.
                    try
                    {
                        var socket = arg.UserToken as Socket;
                        try
                        {
                            // 先关闭，后不报错
                            socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                        }
                        catch (Exception)
                        {

                        }
                        finally
                        {
                            socket.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    poolIP[i] = "0.0.0.0";
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// 添加SocketAsyncEventArgs对象
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal bool Add(SocketAsyncEventArgs arg)
        {
            // boundary grows together with Count, so each newly added item starts out in the
            // available region.
            if (arg != null && pool.Count < this.capacity)
            {
                pool.Add(arg);
                boundary++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 从栈顶弹出一个SocketAsyncEventArgs对象
        /// </summary>
        /// <returns></returns>
        internal SocketAsyncEventArgs PopX()
        {
            lock (pool)
            {
                if (boundary > 0)
                {
                    // The item above the new boundary stays in the list but is now outside the
                    // available region.
                    boundary--;
                    return pool[boundary];
                }
                return null;
            }
        }

        /// <summary>
        /// 归还一个SocketAsyncEventArgs对象
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal bool PushX(SocketAsyncEventArgs arg)
        {
            if (arg != null)
            {
                lock (pool)
                {
                    // The search starts at boundary, so it only finds items currently handed out.
                    // Any other item is swapped to boundary so the available ones stay contiguous.
                    // For example, with boundary 2 and arg at 4, pool[4] takes pool[2], arg moves
                    // to 2, and boundary becomes 3.
                    int index = pool.IndexOf(arg, boundary);
                    if (index == boundary)
                    {
                        boundary++;
                    }
                    else
                    {
                        pool[index] = pool[boundary];
                        pool[boundary++] = arg;
                    }
                }
                return true;
            }
            return false;
        }
    }
}

/*
 * Single background loader: Load queues pages under a lock and starts one STA thread on demand,
 * Run takes pages off the queue one at a time and calls page.Load outside the lock, and Stop
 * empties the queue. The _thread field acts as the running thread's ticket: a thread keeps going
 * only while _thread still refers to it, so Stop followed by Load makes the old thread exit and a
 * new one start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using KTCore;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 在后台线程中依次加载笔记页（图片、录音、课堂标记和背景），NoteBookPage.Load 自己把界面操作交给界面线程
    /// </summary>
    public class PageCacheLoader
    {
        private static readonly PageCacheLoader _instance = new PageCacheLoader();
        public static PageCacheLoader Instance
        {
            get { return _instance; }
        }

        private readonly Queue<NoteBookPage> _pages = new Queue<NoteBookPage>();
        private Thread _thread;

        private PageCacheLoader()
        {
        }

        /// <summary>
        /// 排队加载一页，已排队的页不重复加入
        /// </summary>
        /// <param name="page"></param>
        public void Load(NoteBookPage page)
        {
            if (page == null)
                return;

            lock (_pages)
            {
                // A page already waiting is not queued twice; a page that is being loaded right
                // now can be queued again.
                if (_pages.Contains(page))
                    return;
                _pages.Enqueue(page);

                if (_thread == null)
                {
                    _thread = new Thread(Run);
                    _thread.IsBackground = true;
                    // WPF objects can only be created on STA threads.
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.Start();
                }
                // Wakes Run if it is waiting on an empty queue.
                Monitor.PulseAll(_pages);
            }
        }

        /// <summary>
        /// 停止加载：清空队列，线程做完手上的一页后退出（不等待，以免与界面线程互相等待）
        /// </summary>
        public void Stop()
        {
            lock (_pages)
            {
                _pages.Clear();
                // Detaching the thread makes Run return at its next check; it is not joined.
                // Example: Load(A), Load(B), then Stop while A loads drops B, and the thread exits
                // after finishing A.
                _thread = null;
                Monitor.PulseAll(_pages);
            }
        }

        private void Run()
        {
            while (true)
            {
                NoteBookPage page;
                lock (_pages)
                {
                    while (_thread == Thread.CurrentThread && _pages.Count == 0)
                        Monitor.Wait(_pages);
                    if (_thread != Thread.CurrentThread)
                        return;
                    page = _pages.Dequeue();
                }

                try
                {
                    page.Load();
                }
                catch (Exception ex)
                {
                    // Logged and skipped so one failing page does not end the thread.
                    Log.Error(ex);
                }
            }
        }
    }
}

/*
 * Tracks at most one running sound recording, identified by a page id and a record index, with -1
 * in MPageid and _recordId meaning none. start creates and starts a SoundRecord plus a one-second
 * DispatcherTimer that counts seconds; StopSelfRecord, which acts only for the SoundTc bound in
 * the static m_tc, stops both timers, writes the length as hh:mm:ss into the matching record of
 * m_gpages, saves that page, resets the state, clears the global recording flag and refreshes the
 * note window. Stop goes through the bound control when there is one and otherwise stops directly.
 */
using LeNoteApi;
using TelveRia.SoundClass;
using System;
using System.Collections.Generic;

namespace TelveRia.NotePage
{
    public class PageRecorder
    {
        /// <summary>
        /// Pages searched by StopSelfRecord to store the recording length; when null, no length is
        /// saved.
        /// </summary>
        public List<LeNoteApi.BookClass.PageInfo> m_gpages;
        
        public long MPageid = -1;
        private System.Windows.Threading.DispatcherTimer _recordtimer;
        private int _recordSeconds = 0;
        private int _recordId = -1;
        private SoundRecord m_record;
        /// <summary>
        /// Static, so the bound control is shared by every PageRecorder instance.
        /// </summary>
        public static SoundTc m_tc;
        public void ClearPage(long pageid)
        {
        }
        public int GetRecordSeconds()
        {
            return _recordSeconds;
        }
        public void OnRecordTimerTick(object sender, EventArgs e)
        {
            _recordSeconds++;
        }
        public bool IsRecording()
        {
            // Both ids must be set; start sets them only after the recorder was created and
            // started.
            if (this.MPageid >= 0 && this._recordId >= 0)
            {

                return true;
            }
            else
            {
                return false;
            }
        }
        public bool IsRecordingOf(long pageid, int recid, SoundTc _tc)
        {
            if (pageid >= 0 && recid >= 0 && pageid == this.MPageid && recid == this._recordId)
            {
                // A match also rebinds m_tc to the asking control, so that control can later pass
                // StopSelfRecord's check.
                m_tc = _tc;
                return true;
            }
            else
            {
                return false;
            }

        }
        public void start(string recordpath, long pageid, int reid, SoundTc _tc)
        {

            m_tc = _tc;
            this._recordSeconds = 0;
            try
            {
                this.m_record = new SoundRecord(recordpath);
            }
            catch (Exception e)
            {
                this.m_record = null;// 不沿用上一次的录音器
                LeNoteApi.EvritraLogUtil.Log(e.ToString(), false);
            }
            // If the recorder could not be created, the ids stay unchanged and no timer starts,
            // though m_tc was already set and the seconds count reset.
            if (m_record != null)
            {
                m_record.StartRecording();

                if (this._recordtimer == null)
                {
                    this._recordtimer = new System.Windows.Threading.DispatcherTimer();
                    this._recordtimer.Interval = TimeSpan.FromSeconds(1);
                    this._recordtimer.Tick += new EventHandler(OnRecordTimerTick);
                }
                else
                {
                    // A reused timer is stopped first so the restart begins a fresh one-second
                    // interval.
                    this._recordtimer.Stop();
                }
                this._recordtimer.Start();
                this.MPageid = pageid;
                this._recordId = reid;
            }

        }

        public void StopSelfRecord(SoundTc _tc)
        {
            // Only the control that owns the recording can stop it; when m_tc is null, a null
            // argument also passes.
            if (m_tc == _tc)
            {
                if (Window1.s_notePageWin != null&&Window1.s_notePageWin._vm.recordtime!=null)
                {
                    Window1.s_notePageWin._vm.recordtime.Stop();
                }
                if (this._recordtimer != null)
                {
                    this._recordtimer.Stop();
                }
                if (this.m_gpages != null)
                {
                    for (int n = 0; n <= m_gpages.Count - 1; n++)
                    {
                        if (m_gpages[n].pageid == this.MPageid)
                        {
                            BookClass.PageInfo pageinfo = m_gpages[n];
                            for (int j = 0; pageinfo.PRecInfo != null && j < pageinfo.PRecInfo.Count; j++)
                            {
                                if (pageinfo.PRecInfo[j].RecIndex == this._recordId)
                                {
                                    // The edited record and page are written back into their lists
                                    // before the page is saved; the search ends at the first page
                                    // with a matching id.
                                    BookClass.PageRecInfo rinfo = pageinfo.PRecInfo[j];
                                    rinfo.RecLenth = FormatTime(this._recordSeconds);
                                    pageinfo.PRecInfo[j] = rinfo;
                                    m_gpages[n] = pageinfo;
                                    BookshelfUtilitis.bookshelfInfo.SavePage(pageinfo);
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
                _recordSeconds = 0;
                this.MPageid = -1;
                this._recordId = -1;
                if (this.m_record != null)
                {
                    this.m_record.StopRecording();
                }
                this.m_record = null;
                LeNoteApi.RecordTurnPageFlag.IsRecordingFlag = false;
                if (Window1.s_notePageWin != null)
                {
                    Window1.s_notePageWin.SetVoiceStatus();
                }
                m_tc = null;
            }
        }
        public void Stop()
        {
            bool sucess = true;
            try
            {
                if (m_tc != null)
                {
                    // If the control's own stop throws, the catch below stops directly with the
                    // same m_tc, so the state is still reset.
                    m_tc.StopRecording();
                }
                else
                {
                    this.StopSelfRecord(m_tc);
                }
            }
            catch
            {
                sucess = false;
               
            }
            if (!sucess)
            {
                this.StopSelfRecord(m_tc);
            }
        }
        /// <summary>
        /// 把时间itoa
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string FormatTime(int time)
        {
            // Splits seconds into zero-padded hours, minutes and seconds: 3725 gives 1 h, 2 min, 5
            // s, returned as 01:02:05; hours of 100 or more print all their digits, so 360000
            // gives 100:00:00.
            string shour, smin, ssec;
            int rtime = time;
            int ptime = 0;
            int rtimehour = 0;
            rtimehour = (time) / 3600;
            ptime = (time - rtimehour * 3600) / 60;
            rtime = time - rtimehour * 3600 - ptime * 60;
            if (rtime < 10)
            {
                ssec = "0" + rtime.ToString();
            }
            else
            {
                ssec = rtime.ToString();

            }
            if (ptime < 10)
            {
                smin = "0" + ptime.ToString();
            }
            else
            {
                smin = ptime.ToString();
            }
            if (rtimehour < 10)
            {
                shour = "0" + rtimehour.ToString();
            }
            else
            {
                shour = rtimehour.ToString();
            }
            return shour + ":" + smin + ":" + ssec;

        }
    }
}

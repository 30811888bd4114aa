/*
 * Captures 16 kHz, 16-bit mono audio from an input device into a WAV file. The constructor creates
 * the file and wires two NAudio events, then StartRecording begins capture. Each DataAvailable
 * buffer is appended to the file under m_lock. StopRecording only asks the device to stop, and the
 * RecordingStopped handler closes the writer and disposes the device. Because CloseWriter nulls
 * the writer under the same lock, a buffer that arrives after closing is dropped instead of
 * written.
 */
using System;
using NAudio.Wave;

namespace TelveRia.SoundClass
{
    /// <summary>
    /// 麦克风录音，写入页面的 LeNote{n}.wav
    /// </summary>
    public class SoundRecord
    {
        private readonly object m_lock = new object();
        private WaveInEvent m_wavein;
        private WaveFileWriter m_writer;

        public SoundRecord(string recordpath)
        {
            // The check runs before the WAV file is created, so a machine with no input device
            // gets the exception and no file.
            if (WaveInEvent.DeviceCount <= 0)
            {
                throw new InvalidOperationException("No microphone");
            }
            m_wavein = new WaveInEvent();
            m_wavein.WaveFormat = new WaveFormat(16000, 16, 1);
            m_writer = new WaveFileWriter(recordpath, m_wavein.WaveFormat);
            m_wavein.DataAvailable += WaveIn_DataAvailable;
            m_wavein.RecordingStopped += WaveIn_RecordingStopped;
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        public void StartRecording()
        {
            try
            {
                m_wavein.StartRecording();
            }
            catch (Exception e)
            {
                LeNoteApi.EvritraLogUtil.Log(e.ToString(), false);
                // If capture fails to start, the file is closed and the device disposed, so this
                // instance cannot record again and a new SoundRecord is needed.
                CloseWriter();
                m_wavein.Dispose();
            }
        }

        /// <summary>
        /// 停止录音；最后的数据交出后，RecordingStopped 关闭文件
        /// </summary>
        public void StopRecording()
        {
            m_wavein.StopRecording();
        }

        private void CloseWriter()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.Dispose();
                    m_writer = null;
                }
            }
        }

        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.Write(e.Buffer, 0, e.BytesRecorded);
                }
            }
        }

        private void WaveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                LeNoteApi.EvritraLogUtil.Log(e.Exception.ToString(), false);
            }
            CloseWriter();
            m_wavein.Dispose();
        }
    }
}

/*
 * Holds process-wide flags as bare static fields, with no locking and no change notification; each
 * starts false until assigned.
 */
namespace LeNoteApi
{
    /// <summary>
    /// 录音的全局状态：正在录音/已有录音，以及三个“不再提醒”设置（启动时从 Config 复制）
    /// </summary>
    public static class RecordTurnPageFlag
    {
        public static bool IsRecordingFlag;
        public static bool HaveRecordingFlag;
        public static bool DonotRemindCloseRecord;
        public static bool DonotRemindNewRecord;
        public static bool DonotRemindStopRecording;
    }
}

// Stand-in for WPFMediaKit (camera preview library; not served): the event argument types CameraWin uses.
using System;
using DirectShowLib;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>Raised before a capture device starts: the handler may pick the stream's media type.</summary>
    public class VideoSetupArgs : EventArgs
    {
        public VideoSetupArgs(IAMStreamConfig streamConfig)
        {
            AMStreamConfig = streamConfig;
        }

        public IAMStreamConfig AMStreamConfig { get; private set; }
        public AMMediaType MediaType { get; set; }
    }
}

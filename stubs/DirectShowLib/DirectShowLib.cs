// Stand-in for DirectShowLib (DirectShow interop; not served): media type, stream caps and camera-control
// types as CameraWin calls them; WPFMediaKit's stand-in camera implements the two interfaces.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    /// <summary>A media type; formatPtr holds a VideoFormat for video types.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        /// <summary>
        /// DirectShowLib's AMMediaType also has fixedSizeSamples, temporalCompression and unkPtr,
        /// so this layout differs from the native one.
        /// </summary>
        public Guid majorType;
        public Guid subType;
        public int sampleSize;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    /// <summary>Frame size carried in AMMediaType.formatPtr.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VideoFormat
    {
        public int Width;
        public int Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsSize
    {
        public int Width;
        public int Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoStreamConfigCaps
    {
        /// <summary>
        /// DirectShowLib's version also has video standard, cropping, granularity, frame interval
        /// and bit rate fields; this one keeps four.
        /// </summary>
        public Guid guid;
        public DsSize InputSize;
        public DsSize MinOutputSize;
        public DsSize MaxOutputSize;
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
                return;
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }
            mediaType.formatSize = 0;
        }

        /// <summary>Reads the frame size of a video media type (0x0 if it has none).</summary>
        public static VideoFormat GetVideoFormat(AMMediaType mediaType)
        {
            if (mediaType == null || mediaType.formatPtr == IntPtr.Zero)
                return new VideoFormat();
            return Marshal.PtrToStructure<VideoFormat>(mediaType.formatPtr);
        }

        public static AMMediaType CreateVideoMediaType(int width, int height)
        {
            var mt = new AMMediaType
            {
                majorType = MediaType.Video,
                subType = MediaSubType.RGB32,
                formatType = FormatType.VideoInfo,
                sampleSize = width * height * 4,
                formatSize = Marshal.SizeOf<VideoFormat>()
            };
            mt.formatPtr = Marshal.AllocCoTaskMem(mt.formatSize);
            Marshal.StructureToPtr(new VideoFormat { Width = width, Height = height }, mt.formatPtr, false);
            return mt;
        }
    }

    public interface IAMStreamConfig
    {
        int GetFormat(out AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus
    }

    [Flags]
    public enum CameraControlFlags
    {
        None = 0,
        Auto = 1,
        Manual = 2
    }

    /// <summary>
    /// DirectShowLib's IAMCameraControl also has Get; this one does not.
    /// </summary>
    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags);
        int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags);
    }
}

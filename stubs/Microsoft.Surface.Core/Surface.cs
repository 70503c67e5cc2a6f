// Stand-in for the Surface 2.0 SDK and its table; SendFrame plays the camera.
using System;
using System.Collections.Generic;

namespace Microsoft.Surface.Core
{
    public enum EventThreadChoice { OnBackgroundThread }

    public enum ImageType { Normalized }

    public record ImageMetrics(int Width, int Height, int BitsPerPixel);

    public class InteractiveSurface
    {
        public static InteractiveSurface PrimarySurfaceDevice { get; } = new();
        public int WorkingAreaWidth { get; set; }
        public int WorkingAreaHeight { get; set; }

        public void SendFrame(byte[] image)
        {
            foreach (TouchTarget target in TouchTarget.listening)
            {
                target.receive(image);
            }
        }
    }

    /// <summary>
    /// Both constructor arguments are ignored here, and FrameReceived fires synchronously inside
    /// SendFrame on the caller's thread. The SDK with OnBackgroundThread raises frame events on a
    /// background thread instead.
    /// </summary>
    public class TouchTarget(IntPtr windowHandle, EventThreadChoice threadChoice) : IDisposable
    {
        internal static readonly HashSet<TouchTarget> listening = new();
        bool imageEnabled;

        public event EventHandler<FrameReceivedEventArgs> FrameReceived;

        public void EnableInput() => listening.Add(this);

        public void EnableImage(ImageType type) => imageEnabled = true;

        public void DisableImage(ImageType type) => imageEnabled = false;

        public void Dispose() => listening.Remove(this);

        internal void receive(byte[] image) => FrameReceived?.Invoke(this, new FrameReceivedEventArgs(image, imageEnabled));
    }

    public class FrameReceivedEventArgs(byte[] image, bool imageEnabled) : EventArgs
    {
        public bool TryGetRawImage(ImageType type, int left, int top, int width, int height, out byte[] data, out ImageMetrics metrics)
        {
            data = null;
            metrics = null;
            if (!imageEnabled)
            {
                return false;
            }
            data = new byte[width * height];
            UpdateRawImage(type, data, left, top, width, height);
            metrics = new ImageMetrics(width, height, 8);
            return true;
        }

        public void UpdateRawImage(ImageType type, byte[] data, int left, int top, int width, int height)
        {
            int stride = InteractiveSurface.PrimarySurfaceDevice.WorkingAreaWidth;
            for (int row = 0; row < height; row++)
            {
                Array.Copy(image, (top + row) * stride + left, data, row * width, width);
            }
        }
    }
}

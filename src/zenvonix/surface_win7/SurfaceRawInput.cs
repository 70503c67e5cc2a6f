/*
 * Streams normalized raw touch images from the primary Surface device to a native callback. A
 * lazily created singleton owns a TouchTarget whose frame events run on a background thread.
 * startCapture turns images on, and each frame fills a cached byte buffer and hands it, with its
 * metrics, to the delegate from setProcessFrameCallback, which must therefore be set before
 * capture starts.
 */
using System;

using Microsoft.Surface.Core;
using System.Runtime.InteropServices;


namespace zenvonix
{
    /// <summary>
    /// Matches the native function pointer: image bytes, their count, width, height and bits per
    /// pixel.
    /// </summary>
    delegate void ProcessFrame(byte[] data, int length, int width, int height, int bits);

    public class SurfaceRawInput
    {
        #region Public Interface
        public static SurfaceRawInput instance()
        {
            if (singleton == null)
            {
                singleton = new SurfaceRawInput();
            }
            return singleton;
        }

        public void startCapture()
        {
            touch.EnableInput();
            touch.EnableImage(ImageType.Normalized);
        }

        public void stopCapture() 
        {
            touch.DisableImage(ImageType.Normalized);
            // A null buffer makes the next frame after a restart allocate it again instead of
            // refilling the old one.
            inputImageData = null;
        }

        public void setProcessFrameCallback(IntPtr cFunc)
        {
            // The native function must stay valid for as long as frames can arrive.
            cb = Marshal.GetDelegateForFunctionPointer<ProcessFrame>(cFunc);
        }
        #endregion Public Interface

        #region Private Interface

        private SurfaceRawInput() 
        {

            try
            {
                // Events arrive on a background thread, so the callback runs off the caller's
                // thread.
                touch = new TouchTarget(IntPtr.Zero, EventThreadChoice.OnBackgroundThread);
                touch.FrameReceived += this.OnTouchFrameReceived;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
            }

        }


        private void OnTouchFrameReceived(object sender, FrameReceivedEventArgs evt)
        {
            try
            {
                // The first frame allocates the buffer and records metrics; later frames copy into
                // the same array.
                if (inputImageData == null)
                {
                    evt.TryGetRawImage(
                        ImageType.Normalized,
                        0, 0,
                        InteractiveSurface.PrimarySurfaceDevice.WorkingAreaWidth,
                        InteractiveSurface.PrimarySurfaceDevice.WorkingAreaHeight,
                        out inputImageData,
                        out inputImageMetrics);
                    Console.WriteLine("inputImageMetrics: " + inputImageMetrics.Width + " ; " + inputImageMetrics.Height);
                    
                }
                else
                {
                    evt.UpdateRawImage(
                        ImageType.Normalized,
                        inputImageData,
                        0, 0,
                        InteractiveSurface.PrimarySurfaceDevice.WorkingAreaWidth,
                        InteractiveSurface.PrimarySurfaceDevice.WorkingAreaHeight);
                }

                // The same array is passed each time, so the callback sees it overwritten by the
                // next frame.
                cb(inputImageData, inputImageData.Length, inputImageMetrics.Width, inputImageMetrics.Height, inputImageMetrics.BitsPerPixel);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception in OnTouchFrameReceived: " + exc);
                // Dropping the buffer after any failure makes the next frame fetch fresh image
                // data and metrics.
                inputImageData = null;
            }

        }


        public void shutdown()
        {
            touch.DisableImage(ImageType.Normalized);
            touch.Dispose();
            touch = null;
        }
        #endregion Private Interface

        #region Datatypes 

        static TouchTarget touch;
        static SurfaceRawInput singleton;

        private Byte[] inputImageData;
        private ImageMetrics inputImageMetrics;

        #endregion Datatypes

        // function ptr
        private ProcessFrame cb;
    }
}

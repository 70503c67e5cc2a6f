/*
 * Checks that frames sent through the Surface device reach the native callback only between
 * startCapture and stopCapture, and never after shutdown. Each frame is recorded as width x height
 * x bits followed by its bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Surface.Core;
using Xunit;

namespace zenvonix
{
    public unsafe class SurfaceRawInputTests
    {
        /// <summary>
        /// Static because the unmanaged callback cannot capture instance state. It keeps its
        /// entries for the life of the process.
        /// </summary>
        static readonly List<string> frames = new();

        [UnmanagedCallersOnly]
        static void recordFrame(byte* data, int length, int width, int height, int bits)
        {
            frames.Add($"{width}x{height}x{bits}:" + string.Join(",", new ReadOnlySpan<byte>(data, length).ToArray()));
        }

        [Fact]
        public void framesReachTheCallbackOnlyWhileCapturing()
        {
            InteractiveSurface device = InteractiveSurface.PrimarySurfaceDevice;
            device.WorkingAreaWidth = 3;
            device.WorkingAreaHeight = 2;
            SurfaceRawInput input = SurfaceRawInput.instance();
            input.setProcessFrameCallback((IntPtr)(delegate* unmanaged<byte*, int, int, int, int, void>)&recordFrame);
            input.startCapture();
            device.SendFrame(new byte[] { 1, 2, 3, 4, 5, 6 });
            device.SendFrame(new byte[] { 9, 8, 7, 6, 5, 4 });
            input.stopCapture();
            device.SendFrame(new byte[6]);
            input.startCapture();
            device.SendFrame(new byte[] { 7, 7, 7, 1, 1, 1 });
            input.shutdown();
            device.SendFrame(new byte[6]);
            // The zero-filled frames sent after stopCapture and after shutdown must not appear.
            // The 3 by 2 area gives the 3x2 prefix, with the 8 bits TryGetRawImage always reports.
            Assert.Equal(new[] { "3x2x8:1,2,3,4,5,6", "3x2x8:9,8,7,6,5,4", "3x2x8:7,7,7,1,1,1" }, frames);
        }
    }
}

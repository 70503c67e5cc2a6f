/*
 * Replays a raw image file through the Surface device as frames, and prints each frame's size, bit
 * depth and mean byte through a native callback that is registered before capture starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Surface.Core;

namespace zenvonix
{
    unsafe class Program
    {
        /// <summary>
        /// UnmanagedCallersOnly lets this method's address be taken as a function pointer. Average
        /// throws on a zero-length frame.
        /// </summary>
        [UnmanagedCallersOnly]
        static void printFrame(byte* data, int length, int width, int height, int bits)
        {
            Console.WriteLine($"frame {width}x{height}, {bits} bits, mean {new ReadOnlySpan<byte>(data, length).ToArray().Average(value => value)}");
        }

        static void Main(string[] args)
        {
            InteractiveSurface device = InteractiveSurface.PrimarySurfaceDevice;
            device.WorkingAreaWidth = int.Parse(args[0]);
            device.WorkingAreaHeight = int.Parse(args[1]);
            SurfaceRawInput input = SurfaceRawInput.instance();
            input.setProcessFrameCallback((IntPtr)(delegate* unmanaged<byte*, int, int, int, int, void>)&printFrame);
            input.startCapture();
            // Frames are one byte per pixel, so arguments 3 and 2 give 6-byte chunks. If the file
            // length is not a multiple of that size, the shorter last chunk is still sent.
            foreach (byte[] frame in File.ReadAllBytes(args[2]).Chunk(device.WorkingAreaWidth * device.WorkingAreaHeight))
            {
                device.SendFrame(frame);
            }
            input.stopCapture();
            input.shutdown();
        }
    }
}

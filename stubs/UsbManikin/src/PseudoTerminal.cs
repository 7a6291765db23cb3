// Stand-in for the USB serial line of a manikin: a pseudo-terminal pair. The host opens the
// terminal end (PortName) as a serial port; the manikin reads and writes the controller end.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UsbManikin
{
    internal sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0, POLLIN = 1;

        private readonly int _controller;
        private readonly int _terminal;
        private readonly object _controllerWriteLock = new object();

        public PseudoTerminal()
        {
            _controller = posix_openpt(O_RDWR | O_NOCTTY);
            if (_controller < 0 || grantpt(_controller) != 0 || unlockpt(_controller) != 0)
                throw new InvalidOperationException($"No pseudo-terminal: errno {Marshal.GetLastPInvokeError()}");
            var name = new byte[128];
            ptsname_r(_controller, name, name.Length);
            PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            // Raw line, and the terminal end held open so the controller end reads data, not a hang-up.
            var termios = new byte[256];
            tcgetattr(_controller, termios);
            cfmakeraw(termios);
            tcsetattr(_controller, TCSANOW, termios);
            _terminal = open(PortName, O_RDWR | O_NOCTTY);
        }

        public string PortName { get; }

        /// <summary>Waits up to timeoutMs for bytes; returns none when there are none.</summary>
        public byte[] Read(int timeoutMs)
        {
            var pollFd = new PollFd { Fd = _controller, Events = POLLIN };
            if (poll(ref pollFd, 1, timeoutMs) <= 0 || (pollFd.Revents & POLLIN) == 0)
                return Array.Empty<byte>();
            var buffer = new byte[4096];
            var count = read(_controller, buffer, buffer.Length);
            return count > 0 ? buffer[..(int)count] : Array.Empty<byte>();
        }

        public void Write(byte[] bytes)
        {
            lock (_controllerWriteLock)
                write(_controller, bytes, bytes.Length);
        }

        public void Dispose()
        {
            close(_terminal);
            close(_controller);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern int ptsname_r(int fd, byte[] buffer, nint length);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, nuint count, int timeoutMs);
        [DllImport("libc")] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern int close(int fd);
    }
}

/*
 * Finds devices on serial ports by polling the port list, probing each new port with a version
 * request, and keeping accepted devices in an observable collection whose changes raise
 * DeviceAppeared and DeviceDisappeared. A one-shot timer drives the loop. Each tick lists the port
 * names and refreshes LastSeen on devices it already holds. It opens and probes unknown ports that
 * pass the name filter, hands accepted ones to Device, then removes held devices whose Id matches
 * no listed port name. Start and Stop toggle the timer together with IsRunning. Callers can await
 * a device by Id or by predicate. The collection is locked on every read and write because ticks
 * run on pool threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.Commands;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb;

public class Scanner : BindableObject, IScanner
{
    #region SINGLETON

    /// <summary>
    /// Backing field for Instance, created on its first read.
    /// </summary>
    private static Scanner _instance;            

    /// <summary>
    /// Chains to the bool constructor first, so the collection handler is attached before the tick
    /// handler.
    /// </summary>
    protected Scanner() : this(isInternal: true)
    {
        RefreshTicker.Elapsed += OnRefreshTickerTick;            
    }

    protected ObservableCollection<Device> Devices { get; } = [];

    /// <summary>
    /// With AutoReset off, each Start gives exactly one Elapsed; the tick restarts the timer itself
    /// after a full pass.
    /// </summary>
    private Timer RefreshTicker { get; } = new(interval: 1000) { AutoReset = false };

    protected Scanner(bool isInternal = true)
    {
        // Every Add or Remove on Devices is turned into an appear or disappear event through this
        // handler.
        Devices.CollectionChanged += DevicesInRangeOnCollectionChanged;
    }

    /// <summary>
    /// Raises one appear event per added Device and one disappear event per removed Device; entries
    /// of any other type are skipped.
    /// </summary>
    private void DevicesInRangeOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (var new_item in e.NewItems)
            {
                if (new_item is Device device)
                {
                    OnDeviceAppeared(device);
                }
            }
        }
        if (e.OldItems != null)
        {
            foreach (object old_item in e.OldItems)
            {
                if (old_item is Device device)
                {
                    OnDeviceDisappeared(device);
                }
            }
        }
    }
    public event EventHandler<Device> DeviceAppeared;
    public event EventHandler<Device> DeviceDisappeared;

    private void OnDeviceAppeared(Device e)
    {
        e.Info("Appeared", "Scanning");            
        // The device is passed both as sender and as event argument.
        DeviceAppeared?.Invoke(e, e);
    }

    private void OnDeviceDisappeared(Device e)
    {
        e.Info("Disappeared", "Scanning");         
        DeviceDisappeared?.Invoke(e, e);
    }

    /// <summary>
    /// Returns a completed task when a device with this Id is already held; otherwise it completes
    /// on the first later DeviceAppeared whose Id matches. A timeout of -1 waits with no limit.
    /// </summary>
    public Task<Device> WaitForDeviceToAppearAsync(string deviceId, int timeout = -1)
    {
        var existing_device = GetDeviceOrDefault(deviceId);
        if (existing_device != null)
        {
            return Task.FromResult(existing_device);
        }
            
        this.Trace($"Waiting for {deviceId} to appear, timeout = {timeout}", "Scanning");

        var tcs = new TaskCompletionSource<Device>();
        DeviceAppeared += DeviceAppearedHandler;

        return timeout == -1 ? tcs.Task : tcs.Task.WithTimeoutInMs(timeout);

        void DeviceAppearedHandler(object sender, Device e)
        {
            if(e.Id != deviceId)
            {
                return;
            }

            // Unsubscribes before completing so later appearances no longer reach this source;
            // TrySetResult also tolerates a second completion.
            DeviceAppeared -= DeviceAppearedHandler;
            tcs.TrySetResult(e);
        }
    }
        
    public Task<Device> WaitForDeviceToAppearAsync(Func<Device, bool> filter = null, int timeout = -1)
    {
        // A null filter accepts any device, so the first held or next appearing device is
        // returned.
        filter ??= device => true;

        var existing_device = GetDeviceOrDefault(filter);
        if (existing_device != null)
        {
            return Task.FromResult(existing_device);
        }            
            
        this.Trace($"Waiting for Device to appear, timeout = {timeout} (Custom filter)", "Scanning");

        var tcs = new TaskCompletionSource<Device>();
        DeviceAppeared += DeviceAppearedHandler;

        return timeout == -1 ? tcs.Task : tcs.Task.WithTimeoutInMs(timeout);

        void DeviceAppearedHandler(object sender, Device e)
        {
            if (!filter(e))
            {
                return;
            }

            DeviceAppeared -= DeviceAppearedHandler;
            tcs.TrySetResult(e);
        }
    }
    
    #endregion

    #region EVENTS

    public bool IsRunning
    {
        get => GetValue<bool>();
        private set
        {
            // Events fire only when SetValue reports a change, so setting the same value twice
            // raises nothing.
            if (!SetValue(value)) return;
                
            if(value)
            {
                OnScannerStarted();
            }
            else
            {
                OnScannerStopped();
            }
        }
    }

    public virtual Task StartScanningForDevicesAsync()
    {
        // A second start only warns and leaves the running timer untouched.
        if (IsRunning)
        {
            this.Warn("Already Running", "Scanning");
            return Task.FromResult(true);
        }
            
        return NativeStartScanningForDevicesAsync();
    }

    public event EventHandler Started;
    private void OnScannerStarted()
    {
        this.Info("Started", "Scanning");           
        Started?.Invoke(this, EventArgs.Empty);
    }

    public virtual Task StopScanningForDevicesAsync()
    {
        if (!IsRunning)
        {
            this.Warn("Already Stopped", "Scanning");
            return Task.FromResult(true);
        }

        this.Trace($@"Stopping", "Scanning");

        return NativeStopScanningForDevicesAsync();
    }

    public event EventHandler Stopped;
    private void OnScannerStopped()
    {
        this.Info($"Stopped", "Scanning");            
        Stopped?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region DEVICE MANAGEMENT
        
    public virtual void Clean(Device device)
    {
        device.Info($"Cleaning {device}", "Scanning");                

        // Removal goes through the collection handler, which raises DeviceDisappeared; removing a
        // device that is not held changes nothing.
        lock (Devices)
        {
            Devices.Remove(device);
        }
    }

    public virtual void Clean(string deviceId)
    {
        // Looks the device up by Id before removing it.
        Clean(GetDeviceOrDefault(deviceId));
    }

    public Device GetDeviceOrDefault(string id)
    {
        return GetDeviceOrDefault(device => device.Id == id);
    }

    public Device GetDeviceOrDefault(Func<Device, bool> filter)
    {
        lock (Devices)
        {
            return Devices.FirstOrDefault(filter);
        }
    }

    public IEnumerable<Device> GetDevices(Func<Device, bool> filter = null)
    {
        lock (Devices)
        {
            // Returns a new list, so callers can enumerate it outside the lock while ticks keep
            // changing Devices.
            var result = filter != null ? Devices.Where(filter).ToList() : [.. Devices];
            return result;
        }
    }
    #endregion

    #region INITIALIZATION

    public static Scanner Instance => _instance ??= new Scanner();

    #endregion

    public void SetZalrevelDeviceInformationFilter(IEnumerable<ZalrevelDeviceType> allowedDeviceTypes) => SetZalrevelDeviceInformationFilter(allowedDeviceTypes, true);

    /// <summary>
    /// With no arguments, every ZalrevelDeviceType is allowed.
    /// </summary>
    public void SetZalrevelDeviceInformationFilter() => SetZalrevelDeviceInformationFilter(EnumExtensions.AllAsArray<ZalrevelDeviceType>());

    private async Task OnDeviceAddedAsync(Device addedDevice)
    {
        // A device that fails this test is disposed and never added.
        var is_zalrevel = await addedDevice.TestIsZalrevelAsync();
        if (!is_zalrevel)
        {
            addedDevice.Dispose();
            return;
        }
        
        lock (Devices)
        {
            Devices.Add(addedDevice);
        }

        // Interaction starts only after Add, so DeviceAppeared has already fired for this device.
        addedDevice.StartZalrevelInteraction();
    }

    private void OnDeviceUpdated(Device existingDevice)
    {
        // A known port is only timestamped, never probed again.
        existingDevice.LastSeen = DateTime.UtcNow;
    }

    private void OnDeviceRemoved(Device removedDevice)
    {
        try
        {
            // Clean takes the same lock again; Monitor locks are re-entrant on one thread, so this
            // does not block.
            lock (Devices)
            {
                Clean(removedDevice);
            }
        }
        catch (Exception)
        {
            // The device is disposed before the exception is rethrown to the removal loop's catch.
            removedDevice.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Checked with == false in the tick, so leaving it null accepts every version reply.
    /// </summary>
    public Func<RplVersionInfo, bool> RplVersionInfoFilter { get; set; }

    private async Task<RplVersionInfo> CheckIsZalrevelAsync(SerialPort port)
    {
        var read_tcs = new TaskCompletionSource<RplVersionInfo>();
        // Bytes from every DataReceived call pile up here, because a reply can arrive split across
        // several events.
        var received = new List<byte>();
        port.DataReceived += DataReceivedHandler;
        try
        {
            var command = new CmdReqVersionInfo();
            
            var bytes = command.Framed;
            await port.BaseStream.WriteAsync(bytes, 0, bytes.Length);
            await port.BaseStream.FlushAsync();

            // Waits up to 5000 ms for a version reply.
            return await read_tcs.Task.WithTimeoutInMs(5000);
        }
        finally
        {
            // The handler detaches once a version reply is in or the wait gave up, before the
            // caller may close the port.
            port.DataReceived -= DataReceivedHandler;
        }

        async void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Only character data is read; end-of-file notifications are ignored.
            if (e.EventType != SerialData.Chars)
            {
                return;
            }

            var bytes_to_read = port.BytesToRead;
            var buffer = new byte[bytes_to_read];

            // Reads what the port reported as pending at the time of the event.
            var bytes_read = await port.BaseStream.ReadAsync(
                buffer: buffer,
                offset: 0,
                count: bytes_to_read);
            await port.BaseStream.FlushAsync();

            byte[] collected;
            lock (received)
            {
                received.AddRange(buffer.Take(bytes_read));
                collected = received.ToArray();
            }

            // The whole accumulated buffer is parsed again on every event. For example, if 10
            // bytes come first and 6 later, the second parse sees all 16 bytes and finds a reply
            // that spans both.
            var messages = Device.ExtractMessagesFromByteArray(collected);
            if (messages.Any(message => message is RplVersionInfo))
            {
                // When several messages are parsed, the first version reply is used.
                read_tcs.TrySetResult(messages.First(message => message is RplVersionInfo) as RplVersionInfo);
            }
        }
    }

    protected Task NativeStartScanningForDevicesAsync()
    {
        // The timer starts before IsRunning is set, so the Started handlers run with the loop
        // already armed.
        RefreshTicker.Start();
            
        IsRunning = true;
        return Task.CompletedTask;
    }

    protected Task NativeStopScanningForDevicesAsync()
    {
        // Stopping the timer cancels a pending tick; a pass already running finishes and then sees
        // IsRunning false.
        RefreshTicker.Stop();

        IsRunning = false;
        return Task.CompletedTask;
    }

    internal void SetZalrevelDeviceInformationFilter(IEnumerable<ZalrevelDeviceType> allowedDeviceTypes, bool isNative)
    {
        // The filter keeps the given sequence and runs Contains on it for every reply, so the
        // allowed types are read when each reply is checked.
        RplVersionInfoFilter = info => allowedDeviceTypes.Contains(info.DeviceType);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so names like "/dev/ttyUSB0" or "COM3" pass while
    /// "/dev/ttyS0" does not; the "usb" test ignores case.
    /// </summary>
    private static Func<string, bool> SerialPortNameFilter { get; set; } = s => s.StartsWith("/dev/tty") && s.ToLower().Contains("usb") || s.StartsWith("COM");

    /// <summary>
    /// Elapsed fires on a pool thread once; the tick starts the ticker again when it has probed
    /// every port, so a slow probe never overlaps the next tick.
    /// </summary>
    private async void OnRefreshTickerTick(object sender, ElapsedEventArgs e)
    {
        var ports_found = SerialPort.GetPortNames();

        foreach (var port_name in ports_found)
        {
            SerialPort port = null;
            Device client = null;

            try
            {
                if (!SerialPortNameFilter(port_name))
                {
                    this.Trace($"Ignoring {port_name}", "Scanning");
                    continue;
                }

                // Device Ids are matched against port names, which is how a held device is
                // recognised here.
                var existing_device = GetDeviceOrDefault(port_name);
                if (existing_device != null)
                {
                    OnDeviceUpdated(existing_device);
                    continue;
                }

                // Opened at 115200 baud.
                port = new SerialPort(
                    portName: port_name,
                    baudRate: 115200);

                port.Open();
                // Leftover input and output are dropped before probing, so stale bytes are not
                // parsed as part of the reply.
                port.ReadExisting();
                port.DiscardInBuffer();                    
                port.DiscardOutBuffer();

                var version_info = await CheckIsZalrevelAsync(port);
                if (version_info == null)
                {
                    // A port that gives no version reply is closed and skipped.
                    port.Close();
                    continue;
                }

                // Only an explicit false rejects; a null filter gives null here and the device is
                // kept.
                if (RplVersionInfoFilter?.Invoke(version_info) == false)
                {
                    port.Close();
                    continue;
                }

                this.Info($"{port.PortName}", "DeviceIO");
                // From here the port belongs to the Device, which is disposed on failure instead
                // of being closed directly.
                client = new Device(port);

                await OnDeviceAddedAsync(client);
            }                
            catch (Exception)
            {
                // Any failure while opening, probing or adding releases what was created, and the
                // loop moves on to the next port.
                client?.Dispose();
                port?.Close();
            }
            port = null;
            client = null;
        }
            
        // Held devices whose Id is missing from this tick's port listing are removed.
        var virtual_devices_to_remove = GetDevices(x => !ports_found.Contains(x.Id));
        foreach (var device in virtual_devices_to_remove)
        {
            try
            {
                OnDeviceRemoved(device);
            }
            catch (Exception ex)
            {
                // A failed removal is logged and the remaining devices are still handled.
                this.Warn($"Removing {device} failed", "Scanning", ex);
            }
        }            

        // Rearms only while running, so a Stop during a pass ends polling after that pass.
        if (IsRunning)
            RefreshTicker.Start();
    }
}

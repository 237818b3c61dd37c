// Stand-in for the communication part of the sensor maker's library (LORVINOR.Foundation.Communication.Vsx[.Device]):
// the grabber queues for containers and log messages, the HTTP status client of the rescue update and the serial settings singleton.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Simulation;
using LORVINOR.Types;

namespace LORVINOR.Foundation.Communication.Vsx
{
    /// <summary>
    /// Queue between the receiving side and a reader (GetElement blocks until an item comes). Items handed out are kept
    /// in a cache of the queue's capacity: GetElementAt(1) is the oldest of them, GetElementAt(-1) the newest.
    /// </summary>
    public class VsxMessageList<T> where T : class
    {
        private readonly object _lock = new object();
        private readonly LinkedList<T> _queue = new LinkedList<T>();
        private readonly List<T> _cache = new List<T>();

        public VsxMessageList(int capacity, Strategy strategy)
        {
            Reset(capacity, strategy);
        }

        public int MissingFrames { get; private set; }
        public int Capacity { get; private set; }
        public Strategy CurrentStrategy { get; private set; }
        /// <summary>The number of cached items (those GetElementAt returns).</summary>
        public int Count { get { lock (_lock) { return _cache.Count; } } }

        /// <summary>Clears queue, cache and missing-frames counter, and sets size and strategy.</summary>
        public void Reset(int capacity, Strategy strategy)
        {
            lock (_lock)
            {
                Capacity = Math.Max(1, capacity);
                CurrentStrategy = strategy;
                MissingFrames = 0;
                _queue.Clear();
                _cache.Clear();
            }
        }

        public void Add(T item)
        {
            lock (_lock)
            {
                if (_queue.Count >= Capacity)
                {
                    MissingFrames++;
                    if (CurrentStrategy == Strategy.SaveStrategy)
                    {
                        return;
                    }

                    _queue.RemoveFirst();
                }

                _queue.AddLast(item);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Waits up to timeoutMs (-1: no limit) for an item; false on timeout or cancellation.</summary>
        public (bool state, T element) GetElement(int timeoutMs, CancellationTokenSource cts)
        {
            var deadline = timeoutMs < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_lock)
            {
                while (_queue.Count == 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || (cts?.IsCancellationRequested ?? false))
                    {
                        return (false, null);
                    }

                    Monitor.Wait(_lock, left > TimeSpan.FromMilliseconds(50) ? TimeSpan.FromMilliseconds(50) : left);
                }

                if (CurrentStrategy == Strategy.PreferNewestMessages)
                {
                    while (_queue.Count > 1)
                    {
                        _queue.RemoveFirst();
                        MissingFrames++;
                    }
                }

                var element = _queue.First.Value;
                _queue.RemoveFirst();
                _cache.Add(element);
                if (_cache.Count > Capacity)
                {
                    _cache.RemoveAt(0);
                }

                return (true, element);
            }
        }

        public T GetElementAt(int pos)
        {
            lock (_lock)
            {
                var index = pos > 0 ? pos - 1 : _cache.Count + pos;
                return pos != 0 && index >= 0 && index < _cache.Count ? _cache[index] : null;
            }
        }
    }

    public static class ClientFactory
    {
        public static object CreateHttpClient() => new VsxHttpClient();
    }

    /// <summary>Reads the status page a sensor serves while it flashes a rescue update.</summary>
    public class VsxHttpClient
    {
        /// <summary>state is false when no sensor at ipAddress serves a status page (none is flashing).</summary>
        public (bool state, FirmwareState content, string lastMessage) GetHttpMessage(string ipAddress)
        {
            var sensor = SimulatedSensors.Find(ipAddress);
            var status = sensor?.FlashingStatus;
            return status == null ? (false, new FirmwareState(), $"No status page at {ipAddress}") : (true, new FirmwareState(2, status), status);
        }
    }
}

namespace LORVINOR.Foundation.Communication.Vsx.Device
{
    /// <summary>Process-wide link settings: which protocol Connect uses and, for serial links, sensor type and bus.</summary>
    public class TheSensor
    {
        public enum ProtocolType { Ethernet, Serial }

        public enum ConnectionType { USB_SSI, PROFIBUS, PROFINET, ETHERNET_IP, RS485, CANOPEN }

        public static TheSensor Instance { get; } = new TheSensor();

        public string Sensortype { get; set; }
        public ProtocolType CurrentProtocolType { get; set; } = ProtocolType.Ethernet;
        public ConnectionType CurrentConnectionType { get; set; } = ConnectionType.RS485;
    }
}

/*
 * Runs AMC device discovery and fills the device repository with what it finds. The discovery
 * client pushes each device to OnNext, which only queues it. A timer and one final call after
 * discovery drain the queue, map each device to a Device and add it to the repository. A broadcast
 * run (no endpoint) first empties the repository and uses the configured timeout. A run aimed at
 * one endpoint keeps existing entries and uses one second. Progress percentages are published as
 * messages at the start, every 250 ms while discovery runs, and once at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Messages;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Net.Amc.Communications.Discovery;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NDiscoveredDevice = Ixdalin.Net.Amc.Communications.Discovery.DiscoveredAmcDevice;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Registered as the observer of the client's discovery stream, so OnNext and OnError may be
    /// called from the client's threads while the timers run on thread-pool threads.
    /// </summary>
    internal class DeviceDiscoveryService : IDeviceDiscoveryService, IObserver<NDiscoveredDevice>
    {
        /// <summary>
        /// Shared between OnNext, which adds devices, and ProcessQueue, which removes them on timer
        /// threads and in the final drain; a concurrent queue lets these run at the same time.
        /// </summary>
        private readonly ConcurrentQueue<NDiscoveredDevice> _queue;

        private readonly ILogger<DeviceDiscoveryService> _logger;
        private readonly IDeviceRepository _deviceRepository;
        private readonly IOptions<AppOptions> _options;
        private readonly IAmcLogger _amcLogger;

        private readonly IMapper _mapper;
        private readonly IMessenger _messenger;

        public DeviceDiscoveryService(
            ILogger<DeviceDiscoveryService> logger,
            IMapper mapper,
            IMessenger messenger,
            IDeviceRepository deviceRepository,
            IOptions<AppOptions> options,
            IAmcLogger amcLogger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _amcLogger = amcLogger ?? throw new ArgumentNullException(nameof(amcLogger));
            _queue = new ConcurrentQueue<NDiscoveredDevice>();
        }

        public Task DiscoverAsync(CancellationToken cancellationToken = default)
        {
            // DiscoveryTimeout is taken as seconds; a value of 5 gives a five-second run.
            var timeout = TimeSpan.FromSeconds(_options.Value.DiscoveryTimeout);
            return InternalDiscoverAsync(null, timeout, cancellationToken);
        }

        public Task DiscoverAsync(IPEndPoint endpoint, CancellationToken cancellationToken = default)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            var timeout = TimeSpan.FromSeconds(1);
            return InternalDiscoverAsync(endpoint, timeout, cancellationToken);
        }

        private async Task InternalDiscoverAsync(
            IPEndPoint endpoint,
            TimeSpan timeout,
            CancellationToken cancellationToken)
        {
            // The linked token ends discovery when either the caller cancels or the timeout
            // elapses, whichever comes first.
            using var timeoutCTS = new CancellationTokenSource(timeout);
            using var linkedCTS = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCTS.Token);

            // Only a broadcast run replaces the whole list; a single-endpoint run adds its result
            // to the devices already stored.
            if (endpoint == null)
            {
                await _deviceRepository.RemoveAllAsync().ConfigureAwait(false);
            }

            // The drain timer starts after 100 ms and runs every 250 ms. The queue is drained once
            // more when discovery returns, so devices queued in the last interval are mapped too.
            using var timer = new Timer(ProcessQueue, null, 100, 250);
            await DiscoveryThreadAsync(endpoint, timeout, linkedCTS.Token).ConfigureAwait(false);
            ProcessQueue(null);
        }

        private async Task DiscoveryThreadAsync(
            IPEndPoint endpoint,
            TimeSpan timeout,
            CancellationToken cancellationToken)
        {
            // Zero is published before the queue is cleared, so listeners see a reset before any
            // device of this run is added.
            SendNotification(0);
            // Drops devices left over from an earlier run, so they are not added now.
            _queue.Clear();

            var sw = Stopwatch.StartNew();
            // Percent is elapsed over timeout, e.g. 2.5 s of a 5 s timeout gives 50; both are in
            // TimeSpan ticks, and DiscoveryProgressMessage clamps the value at 100.
            void ProgressCallback() => SendNotification(CalcPercent(sw.Elapsed.Ticks, timeout.Ticks));

            // The progress timer fires at once and then every 250 ms; it is disposed when
            // discovery returns, before the final report.
            using (new Timer(m => ProgressCallback(), null, 0, 250))
            {
                await StartDeviceDiscoveryAsync(endpoint, cancellationToken).ConfigureAwait(false);
            }
            sw.Stop();
            _logger.LogDebug("Device discovery took: {0}ms", sw.ElapsedMilliseconds);

            // The final report uses the stopped elapsed time, so a run cancelled after 1 s of 5 s
            // ends at 20 rather than 100.
            ProgressCallback();
        }

        private async Task StartDeviceDiscoveryAsync(IPEndPoint endpoint, CancellationToken cancellationToken)
        {
            var factory =
                _options.Value.AmcLoggingEnabled
                ? new AmcDiscoveryClientFactory(_amcLogger)
                : new AmcDiscoveryClientFactory();

            // A null endpoint is passed through to the factory for a broadcast session.
            using (var session = await factory.CreateClientSessionAsync(cancellationToken, endpoint).ConfigureAwait(false))
            {
                // Subscribing before DiscoverAmcAsync starts means devices found early in the run
                // still reach OnNext.
                session.Client.WhenAmcDiscovered.Subscribe(this);

                // Cancellation, which includes the timeout expiring, is logged at debug level and
                // treated as the normal end. Other failures are logged as errors. Neither is
                // rethrown, so the caller's task completes in both cases.
                try
                {
                    await session.Client.DiscoverAmcAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
                {
                    _logger.LogDebug("Device discovery was canceled");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Device discovery failed");
                }
            }
        }

        /// <summary>
        /// Integer arithmetic truncates. For example, 3 s of a 4 s timeout gives 30,000,000 * 100 /
        /// 40,000,000 = 75.
        /// </summary>
        private static ushort CalcPercent(long curTicks, long maxTicks) => (ushort) (curTicks * 100 / maxTicks);

        private void SendNotification(ushort value) => _messenger.Publish(new DiscoveryProgressMessage(value));

        /// <summary>
        /// May run on several timer ticks and the final direct call at once; TryDequeue hands each
        /// device to exactly one caller. The repository add is not awaited, so a run can return
        /// before every add has finished.
        /// </summary>
        private void ProcessQueue(object state)
        {
            while (_queue.TryDequeue(out var discoveredDevice))
            {
                var device = _mapper.Map<Device>(discoveredDevice);
                _deviceRepository.AddAsync(device).FireAndForgetSafeAsync();
            }
        }

        #region IObserver<NDiscoveredDevice>

        /// <summary>
        /// Nothing is done on completion; the end of a run is signalled by DiscoverAmcAsync
        /// returning.
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Stream errors are only logged; the run continues until discovery returns or is
        /// cancelled.
        /// </summary>
        public void OnError(Exception error)
        {
            _logger.LogError(error, "Received exception when running discovery");
        }

        public void OnNext(NDiscoveredDevice device)
        {
            // Mapping and storage are left to ProcessQueue so the client's callback returns
            // quickly.
            _queue.Enqueue(device);
        }

        #endregion
    }
}

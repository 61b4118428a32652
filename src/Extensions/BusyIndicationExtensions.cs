/*
 * Marks an IBusyIndication busy and returns a disposable that clears the flag, so a using block
 * keeps the flag set for exactly its scope.
 */
using System;
using Ixdalin.AMCIPConfig.Core.Common;
using System.Reactive.Disposables;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    public static class BusyIndicationExtensions
    {
        public static IDisposable StartBusyIndication(this IBusyIndication busyIndication)
        {
            if (busyIndication == null)
            {
                throw new ArgumentNullException(nameof(busyIndication));
            }

            busyIndication.IsBusy = true;

            // Rx runs this action only on the first Dispose.
            return Disposable.Create(() => busyIndication.IsBusy = false);
        }
    }
}

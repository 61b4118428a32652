/*
 * Message reporting firmware upgrade progress for one device: the stage name, its number out of
 * the stage count, a percentage within that stage, and an optional exception. The constructor
 * clamps the percentage to 0..100 and rejects a null device or a null stage name.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Models;
using System;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    public sealed class FirmwareUpgradeProgressMessage : IMessage
    {
        public FirmwareUpgradeProgressMessage(Device device, string stageName, int stageNo, int numStages, int progress, Exception exc = null)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            Stage = stageName ?? throw new ArgumentNullException(nameof(stageName));

            if (progress < 0) progress = 0;
            if (progress > 100) progress = 100;

            // With numStages 2, a stageNo of 3 throws ArgumentOutOfRangeException; a numStages of
            // 0 throws first, before stageNo is looked at.
            if (numStages < 1) throw new ArgumentException("At least one stage must exist", nameof(numStages));
            if (stageNo > numStages) throw new ArgumentOutOfRangeException(nameof(stageNo));

            StageNo = stageNo;
            NumStages = numStages;

            Progress = progress;

            Exception = exc;
        }

        public Device Device { get; }

        public string Stage { get; }

        public int StageNo { get; }

        public int NumStages { get; }

        public int Progress { get; }

        public Exception Exception { get; }
    }
}

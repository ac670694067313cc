/*
 * Holds a snapshot of a file transfer in progress: the byte counts and the timing and rate figures
 * set by whoever raises it, plus a percentage computed from the byte counts.
 */
using OneClickMini.Defines;
using System;

namespace OneClickMini.Infrastructure
{
    public class FileTransferProgressEventArgs
    {
        #region Properties

        public OneClickMiniEnums.FILE_TRANSFER_TYPE TransferType { get; set; }

        public string SourceFilePath { get; set; }

        public string DestinationFilePath { get; set; }

        public double TimeToTransfer { get; set; }

        public long TransferedBytes { get; set; }

        public long TotalBytes { get; set; }

        public TimeSpan TransferElapsedTime { get; set; }

        public TimeSpan TransferEstimatedTime { get; set; }

        public double TransferRate { get; set; }

        public double ProgressPercentage
        {
            get
            {
                // A zero total gives 0 instead of dividing by zero. Otherwise 512 of 2048 bytes
                // gives 25.0, and the result is not clamped, so a count above the total gives more
                // than 100.
                if (TotalBytes == 0) return 0.0;
                return (double)TransferedBytes / (double)TotalBytes * 100.0;
            }
        }

        #endregion
    }
}

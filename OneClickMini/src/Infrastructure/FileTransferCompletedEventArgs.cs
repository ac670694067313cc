/*
 * Carries the outcome of one finished file transfer to event handlers. It holds the direction, the
 * source and destination paths, the bytes moved against the total, whether the transfer was
 * canceled or succeeded, and any exception.
 */
using OneClickMini.Defines;
using System;

namespace OneClickMini.Infrastructure
{
    public class FileTransferCompletedEventArgs : EventArgs
    {
        #region Properties        

        public OneClickMiniEnums.FILE_TRANSFER_TYPE TransferType { get; set; }

        public string SourceFilePath { get; set; }

        public string DestinationFilePath { get; set; }

        public bool IsCanceled { get; set; }

        public long TransferedBytes { get; set; }

        public long TotalBytes { get; set; }

        public bool IsSuccess { get; set; }

        public Exception InnerException { get; set; }

        #endregion
    }
}

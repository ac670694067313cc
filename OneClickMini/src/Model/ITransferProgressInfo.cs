/*
 * Describes a transfer's progress: running flag, percentage, completion, success and an error
 * message.
 */
namespace OneClickMini.Model
{
    public interface ITransferProgressInfo
    {
        bool IsTransfering { get; set; }
        int TransferPercentage { get; set; }
        bool IsCompletedTransfer { get; set; }
        bool IsSucceededTransfer { get; set; }
        string ErrorMessage { get; set; }
    }
}

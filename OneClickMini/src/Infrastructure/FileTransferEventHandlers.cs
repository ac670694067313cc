/*
 * Delegate signatures for file-transfer completion and progress notifications.
 */
namespace OneClickMini.Infrastructure
{
	public delegate void FileTransferCompletedEventHander(FileTransferCompletedEventArgs e);

	public delegate void FileTransferProgressEventHander(FileTransferProgressEventArgs e);
}

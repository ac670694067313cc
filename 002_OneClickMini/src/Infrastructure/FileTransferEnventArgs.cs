using Consts.WCF.Download;
using Contract.WCF.Download;

namespace OneClickMini.Infrastructure
{
	public delegate void FileTransferCompletedEventHander(FileTransferCompletedEventArgs e);

	public delegate void FileTransferProgressEventHander(FileTransferProgressEventArgs e);
}

/*
 * Wraps a CloudOperationProgress value so it can be raised through the operation's Progress event.
 */
using SylaNex.DataAccess.Model.Treatment;
using System;

namespace SylaNex.AIFeatures.CloudOperations;

class ProgressEventArgs : EventArgs
{
	public CloudOperationProgress Progress { get; }

	public ProgressEventArgs(CloudOperationProgress progress)
	{
		Progress = progress;
	}
}

using System;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseManagerGUI.Helpers
{
	/// <summary>
	/// Runs at most maxCount jobs at once; a job added while all slots are busy waits for one. The
	/// task Add returns completes when the job has run.
	/// </summary>
	public class TaskPool
	{
		private readonly SemaphoreSlim slots;

		public TaskPool(int maxCount)
		{
			slots = new SemaphoreSlim(maxCount);
		}

		public async Task Add(Func<Task> job)
		{
			await slots.WaitAsync();
			try
			{
				await job();
			}
			finally
			{
				slots.Release();
			}
		}
	}
}

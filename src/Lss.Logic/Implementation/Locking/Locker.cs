/*
 * Prevents two tasks with the same request identifier from being processed at once. Locker asks
 * the policy to enter, then returns a disposable whose Dispose tells the policy to exit.
 * ManyWindowLockPolicy tracks the active identifiers in a static set.
 */
using System;
using System.Collections.Generic;
using Lantevan.Lss.Logic.Locking;
using Task = Lantevan.Lss.Contracts.Tasks.Base.Task;

namespace Lantevan.Lss.Logic.Implementation.Locking
{
	public sealed class Locker : ILocker
	{
		private readonly ILockPolicy lockPolicy;

		public Locker(ILockPolicy lockPolicy)
		{
			this.lockPolicy = lockPolicy;
		}

		public IDisposable TryGetLock(Task task)
		{
			if (!lockPolicy.TryEnter(task))
			{
				throw new InvalidOperationException($"Запрос '{task.RequestId}' уже обрабатывается.");
			}
			// The caller must dispose the result to release the identifier; until then, another
			// task with the same identifier throws.
			return new Lock(() => lockPolicy.Exit(task));
		}

		private sealed class Lock : IDisposable
		{
			private Action release;

			public Lock(Action release)
			{
				this.release = release;
			}

			public void Dispose()
			{
				// Setting release to null after the call makes a second Dispose do nothing.
				release?.Invoke();
				release = null;
			}
		}
	}

	/// <summary>
	/// Одновременно обрабатывается много запросов, но не два с одним идентификатором.
	/// </summary>
	public sealed class ManyWindowLockPolicy : ILockPolicy
	{
		private static readonly HashSet<string> requestsInProgress = new HashSet<string>();

		public bool TryEnter(Task task)
		{
			lock (requestsInProgress)
			{
				// Tasks without an identifier always enter and are never tracked.
				return string.IsNullOrEmpty(task.RequestId) || requestsInProgress.Add(task.RequestId);
			}
		}

		public void Exit(Task task)
		{
			lock (requestsInProgress)
			{
				// For such tasks nothing is removed, because an empty identifier is never added.
				requestsInProgress.Remove(task.RequestId ?? string.Empty);
			}
		}
	}
}

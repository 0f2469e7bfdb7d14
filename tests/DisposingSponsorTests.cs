/*
 * Marshals an object with a short lease, registers a DisposingSponsor on that lease, and expects
 * the object to be disposed and the lease to reach Expired. The lifetime settings it changes are
 * static, so they stay in force for later code in the same process.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using IxmeZo.Utility.ServerUtil;
using Xunit;

namespace IxmeZo.Utility.ServerUtil.Tests
{
	/// <summary>
	/// Job 8: the lease manager of Mono's runtime calls the sponsor when the lease ends.
	/// </summary>
	public class DisposingSponsorTests
	{
		/// <summary>
		/// Dispose only sets the event the test waits on.
		/// </summary>
		private class Remoted : MarshalByRefObject, IDisposable
		{
			public ManualResetEvent Disposed = new ManualResetEvent(false);

			public void Dispose()
			{
				Disposed.Set();
			}
		}

		[Fact]
		public void DisposesTheObjectAndEndsTheLease()
		{
			// Set before Marshal so the new lease gets a 400 ms life polled every 100 ms.
			LifetimeServices.LeaseManagerPollTime = TimeSpan.FromMilliseconds(100);
			LifetimeServices.LeaseTime = TimeSpan.FromMilliseconds(400);
			Remoted remoted = new Remoted();
			RemotingServices.Marshal(remoted);
			ILease lease = (ILease)RemotingServices.GetLifetimeService(remoted);
			lease.Register(new DisposingSponsor(remoted));

			Assert.True(remoted.Disposed.WaitOne(5000));
			// The state may change only after Dispose signals, so this polls up to 50 times 100
			// ms, about 5 seconds, before the final check.
			for (int i = 0; i < 50 && LeaseState.Expired != lease.CurrentState; i++)
				Thread.Sleep(100);
			Assert.Equal(LeaseState.Expired, lease.CurrentState);
		}
	}
}

using System;
using System.Runtime.Remoting.Lifetime;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// This class is to assist in destroying a remoted object that
	/// implemented IDisposable when its lease times out. It implements
	/// an ISponsor used to hook the remote object, and on rennewal
	/// calls Dispose on the object.
	/// </summary>
	public class DisposingSponsor : ISponsor
	{
		/// <summary>
		/// Disposed on the first Renewal call, which the lease manager makes as the lease is about
		/// to expire. Returning TimeSpan.Zero then declines renewal, so the object is not kept
		/// alive afterwards.
		/// </summary>
		private IDisposable mManagedObj;

		#region Construction
		/// <summary>
		/// Sole constructor
		/// </summary>
		/// <param name="managedObj">The object that needs to be disposed.</param>
		public DisposingSponsor( IDisposable managedObj )
		{
			mManagedObj = managedObj;
		}
		#endregion

		/// <summary>
		/// Called to determine if the lease should be renewed.
		/// </summary>
		/// <remarks>
		/// The managed object is Disposed all means,
		/// never to be renewed.
		/// </remarks>
		public System.TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease leaseInfo)
		{
			// the leaseInfo argument holds information  
			// about the lifetime of the object passed in when the ISponsor is 
			// registered.  

			mManagedObj.Dispose();
			// Returning TimeSpan.Zero stops the lease
			return TimeSpan.Zero;
		}
	}

}

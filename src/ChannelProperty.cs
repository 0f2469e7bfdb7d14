using System;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// The properties that describe a channel.
	/// </summary>
	[Flags]
	public enum ChannelProperty
	{
		None = 0,
		Name = 1,
		State = 2,
		Mode = 4,
		All = Name | State | Mode
	}
}

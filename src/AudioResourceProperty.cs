using System;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// The properties that describe an audio resource.
	/// </summary>
	[Flags]
	public enum AudioResourceProperty
	{
		None = 0,
		Channels = 1,
		SampleRate = 2,
		All = Channels | SampleRate
	}
}

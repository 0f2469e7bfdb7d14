using System;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// The properties that describe a video resource.
	/// </summary>
	[Flags]
	public enum VideoResourceProperty
	{
		None = 0,
		Format = 1,
		FrameRate = 2,
		All = Format | FrameRate
	}
}

using System;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// The properties that describe a timecode resource.
	/// </summary>
	[Flags]
	public enum TimecodeResourceProperty
	{
		None = 0,
		Source = 1,
		DropFrame = 2,
		All = Source | DropFrame
	}
}

using System;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// The properties that describe a GPI resource.
	/// </summary>
	[Flags]
	public enum GPIResourceProperty
	{
		None = 0,
		Input = 1,
		Output = 2,
		All = Input | Output
	}
}

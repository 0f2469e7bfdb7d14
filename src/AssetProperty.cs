using System;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// The properties that describe an asset.
	/// </summary>
	[Flags]
	public enum AssetProperty
	{
		None = 0,
		Name = 1,
		Duration = 2,
		Format = 4,
		All = Name | Duration | Format
	}
}

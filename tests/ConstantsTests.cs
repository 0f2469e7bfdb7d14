/*
 * Checks that Constants.GetPropertyString joins the names of the set flags with "+" for each of
 * the six property enums. Names follow flag value order, All expands to its single flags, and None
 * gives an empty string. A plain int and null also give an empty string.
 */
using IxmeZo.Utility.ServerUtil;
using Xunit;

namespace IxmeZo.Utility.ServerUtil.Tests
{
	/// <summary>
	/// Job 6: the names of the set flags of each property kind.
	/// </summary>
	public class ConstantsTests
	{
		/// <summary>
		/// The parameter is object, so each enum value arrives boxed as its own enum type; 3
		/// arrives as an int, not an enum, and is expected to give "".
		/// </summary>
		[Theory]
		[InlineData(AssetProperty.Name | AssetProperty.Format, "Name+Format")]
		[InlineData(AssetProperty.All, "Name+Duration+Format")]
		[InlineData(AssetProperty.None, "")]
		[InlineData(ChannelProperty.State | ChannelProperty.Mode, "State+Mode")]
		[InlineData(ChannelProperty.All, "Name+State+Mode")]
		[InlineData(VideoResourceProperty.FrameRate, "FrameRate")]
		[InlineData(VideoResourceProperty.All, "Format+FrameRate")]
		[InlineData(AudioResourceProperty.Channels | AudioResourceProperty.SampleRate, "Channels+SampleRate")]
		[InlineData(AudioResourceProperty.None, "")]
		[InlineData(TimecodeResourceProperty.All, "Source+DropFrame")]
		[InlineData(TimecodeResourceProperty.DropFrame, "DropFrame")]
		[InlineData(GPIResourceProperty.Input | GPIResourceProperty.Output, "Input+Output")]
		[InlineData(GPIResourceProperty.None, "")]
		[InlineData(3, "")]
		[InlineData(null, "")]
		public void GetPropertyStringNamesTheSetFlags(object property, string expected)
		{
			Assert.Equal(expected, Constants.GetPropertyString(property));
		}
	}
}

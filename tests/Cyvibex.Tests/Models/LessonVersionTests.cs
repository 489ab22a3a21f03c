using Cyvibex.Models.LessonParts;
using Xunit;

namespace Cyvibex.Tests.Models
{
	// A lesson is shown only when its version is equal to or less than the one the app supports.
	public class LessonVersionTests
	{
		[Theory]
		[InlineData("1.2.2", true)]
		[InlineData("1.1.9", true)]
		[InlineData("0.9.9", true)]
		[InlineData("1.2.3", false)]
		[InlineData("1.3.0", false)]
		[InlineData("2.0.0", false)]
		public void ComparesMajorThenMinorThenPatch(string lesson, bool supported)
		{
			// Minor decides before patch: 1.1.9 passes though its patch is above 2, and 1.2.3
			// fails by its patch alone.
			Assert.Equal(supported, new LessonVersion(lesson).EqualsOrLessThan(new LessonVersion(1, 2, 2)));
		}

		[Fact]
		public void MissingOrBrokenPartsStayZero()
		{
			Assert.Equal("2020.0.0", new LessonVersion("2020").ToString());
			// Missing parts are 0, and a part that is not a number reads as 0.
			Assert.Equal("3.0.7", new LessonVersion("3.x.7").ToString());
		}

		[Theory]
		[InlineData("1.3.4.5.6.7", true)]
		[InlineData("2021.1.3x", false)]
		[InlineData("", false)]
		public void ValidatesDotSeparatedNumbers(string version, bool valid)
		{
			// Any count of dot-separated numbers is valid. A letter in a part, or an empty string,
			// is not.
			Assert.Equal(valid, LessonVersion.IsVersionStringValid(version));
		}
	}
}

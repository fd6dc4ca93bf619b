using SolvaVex.Infrastructure.DataValues;
using Xunit;

namespace SolvaVex.Tests.DataValues
{
    public class SpecialDataValuesTests
    {
        [Fact]
        public void AnInvalidValueShowsItsErrorAndKeepsItWhenRenamed()
        {
            var invalid = new InvalidDataValue("x", "Timed out", "this.x", hasTimedOut: true);

            var renamed = (InvalidDataValue)invalid.ChangeDisplayName("y");

            Assert.Equal("y", renamed.DisplayName);
            Assert.Equal("Timed out", renamed.ToString());
            Assert.Equal("this.x", renamed.InternalName);
            Assert.True(renamed.HasTimedOut);
        }

        [Fact]
        public void ANotDisplayedValueStaysNotDisplayedWhenRenamed()
        {
            var hidden = new NotDisplayDataValue(new InvalidDataValue("x", "error", "this.x"));

            Assert.Same(hidden, hidden.ChangeDisplayName("y"));
        }

        [Fact]
        public void TextHelpersEscapeLiteralsAndShortenEnumNames()
        {
            Assert.Equal("\"a\\\"b\\n\\\\\"", Utils.ToLiteral("a\"b\n\\"));
            Assert.Equal("Open | Read", IDataValueSimpleExtensions.TrimEnumNames("System.IO.FileMode.Open | System.IO.FileAccess.Read"));
        }
    }
}

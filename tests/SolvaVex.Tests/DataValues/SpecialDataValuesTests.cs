using SolvaVex.Infrastructure.DataValues;
using Xunit;

namespace SolvaVex.Tests.DataValues
{
    public class SpecialDataValuesTests
    {
        [Fact]
        public void AMissingValueShowsTheNotAvailableTextAndKeepsItsName()
        {
            Assert.Equal("n/a", MissingDataValue.Instance.DisplayName);
            Assert.Equal("n/a", MissingDataValue.Instance.ToString());
            Assert.Same(MissingDataValue.Instance, MissingDataValue.Instance.ChangeDisplayName("x"));
        }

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
        public void BlankValuesAreDisplayedByTheirNameAndCompareAsMissing()
        {
            var thrown = new ImplicitlyThrownExceptionDataValue("System.NullReferenceException");

            Assert.Equal("System.NullReferenceException", thrown.ToString());
            Assert.False(thrown.HasDataMembers);
            Assert.Equal(0, thrown.DataMembers.Count);
            Assert.Same(MissingDataValue.Instance, thrown.GetMemberForComparison("Message"));
        }

        [Fact]
        public void ANotDisplayedValueShowsTheValueItWrapsWithoutItsInternalName()
        {
            var hidden = new NotDisplayDataValue(new InvalidDataValue("x", "error", "this.x"));

            Assert.Equal("x", hidden.DisplayName);
            Assert.Equal(string.Empty, hidden.InternalName);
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

using SMath.Manager;
using Xunit;

namespace WriterManager.Tests
{
    public class EditingTests
    {
        [Fact]
        public void SetTextThenPlainText()
        {
            var area = new WriterArea(new SessionProfile());
            area.SetText("one\ntwo\nthree");
            Assert.Equal("one\ntwo\nthree", area.PlainText);
            Assert.Equal(3, area.ParagraphsCount);
        }
    }
}

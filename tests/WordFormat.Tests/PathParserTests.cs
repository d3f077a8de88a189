/*
 * Checks the tokenizer for path strings. Each ParsePath call advances by one token. After a
 * Command or Number token, the test reads its value through Operation() or Number(), so each of
 * those reads depends on the ParsePath call just before it. One test walks a complete path. The
 * other covers a value left empty between separators and a command the parser does not recognise.
 */
using App.Documents;
using Xunit;
using Operation = App.Documents.PathParser.PathOperation;
using Token = App.Documents.PathParser.PathToken;

namespace WordFormat.Tests
{
    public class PathParserTests
    {
        [Fact]
        public void TokenizesAPlainPath()
        {
            PathParser parser = new PathParser("m 0,0 l 100,0,100,-100 x e", null);
            // Operations mark where a Command token is expected and doubles mark where a Number
            // token is expected; the comma list after l yields four separate numbers.
            var expected = new object[] { Operation.MoveTo, 0.0, 0.0, Operation.LineTo, 100.0, 0.0, 100.0, -100.0, Operation.Close, Operation.End };

            foreach (object item in expected)
            {
                Token token = parser.ParsePath();
                if (item is Operation)
                {
                    Assert.Equal(Token.Command, token);
                    Assert.Equal(item, parser.Operation());
                }
                else
                {
                    Assert.Equal(Token.Number, token);
                    Assert.Equal(item, parser.Number());
                }
            }
            // After the e command the parser still reports one more token, EndOfPath, so the End
            // operation and the end of the text are distinct tokens.
            Assert.Equal(Token.EndOfPath, parser.ParsePath());
        }

        [Fact]
        public void ReportsOmittedValuesAndUnknownCommands()
        {
            PathParser parser = new PathParser("l,5 qb", null);

            Assert.Equal(Token.Command, parser.ParsePath());
            // The comma right after l stands for an omitted value, which the parser reports as a
            // Number of 0 before it reads the 5.
            Assert.Equal(Token.Number, parser.ParsePath());
            Assert.Equal(0.0, parser.Number());
            Assert.Equal(Token.Number, parser.ParsePath());
            Assert.Equal(5.0, parser.Number());
            Assert.Equal(Token.UnknownCommand, parser.ParsePath());
        }
    }
}

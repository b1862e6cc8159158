/*
 * Runs whole scripts through the program with ProgramRunner.Format and compares the exit code,
 * standard output and standard error it returns. Each expected output is built by Lines, which
 * joins with \n and adds no trailing line break. The cases cover choosing a style, failing runs,
 * formatting-off regions, SQLCMD text, batch separators, joins and the spacing of parentheses.
 */
using System;
using Format.Engine.Formatting.Options;
using Format.Engine.Loader;
using Xunit;
using static Format.Engine.Tests.ProgramRunner;

namespace Format.Engine.Tests
{
    public class FormatTests
    {
        [Fact]
        public void FormatsAScriptByTheDefaultStyleAndByAUserStyle()
        {
            const string script = "select a,b from t\nGO\nselect c from u";
            // The script's GO line splits it into two batches; the output keeps GO on its own
            // line, with an empty line before the next batch, and the column list breaks after
            // each comma.
            Assert.Equal((0, Lines("select a,", "b", "from t", "GO", "", "select c", "from u"), ""), ProgramRunner.Format(script));

            var style = new LayoutOptions { Name = "Commas first", OptionsVersion = LayoutOptions.CurrentOptionsVersion, PlaceCommasBeforeListItems = true };
            // The style is saved into ProgramRunner.StylesFolder before the run that selects
            // "Commas first" by name.
            new StylesManager(ProgramRunner.StylesFolder).SaveStyle(style);
            Assert.Equal(Lines("insert into t (a", ",b)", "values (1, 2)"), ProgramRunner.Format("insert into t (a, b) values (1, 2)", "Commas first").Out);
        }

        [Fact]
        public void AnUnknownStyleFails()
        {
            // Exit code 1 comes from ProgramRunner catching the thrown exception and writing its
            // message as the error line, with nothing on standard output.
            Assert.Equal((1, "", "Unknown style name 'Nope'" + Environment.NewLine), ProgramRunner.Format("select 1", "Nope"));
        }

        [Fact]
        public void AScriptThatDoesNotParseFailsWithItsErrors()
        {
            var result = ProgramRunner.Format("select from where\nGO\nselect (");

            Assert.Equal((1, ""), (result.Code, result.Out));
            // Both batches fail to parse, and their errors are joined with ", " into one message,
            // in script order.
            Assert.Equal("Incorrect syntax near 'from'., Incorrect syntax near '('." + Environment.NewLine, result.Error);
        }

        [Fact]
        public void TextBetweenFormattingOffAndOnStaysAsTyped()
        {
            const string script = "-- SQL Prompt formatting off\nselect   a,b   from    t\n-- SQL Prompt formatting on\nselect   a,b   from    t";

            // The statement between the off and on comments keeps its extra spaces, while the same
            // statement after the on comment is laid out.
            Assert.Equal(Lines("-- SQL Prompt formatting off", "select   a,b   from    t", "-- SQL Prompt formatting on", "select a,", "b", "from t"),
                ProgramRunner.Format(script).Out);
        }

        [Fact]
        public void SqlCmdLinesAndVariablesComeBackAsTyped()
        {
            const string script = ":setvar Db Sales\nselect * from $(Db).dbo.Orders where n = '$(Db)'\n:r other.sql\n";

            // The command lines and both $(Db) references are expected back character for
            // character, and the script's final line break gives the trailing empty entry.
            Assert.Equal(Lines(":setvar Db Sales", "select *", "from $(Db).dbo.Orders", "where n = '$(Db)'", ":r other.sql", ""),
                ProgramRunner.Format(script).Out);
        }

        [Fact]
        public void StatementsAfterGoOrAPartitionListKeepTheirOwnLines()
        {
            // The comment lines after GO stay with the statement below them, and a statement after
            // a partitions list starts after an empty line instead of joining it.
            Assert.Equal(Lines("select 1", "GO", "", "-- a", "-- b", "select 2"), ProgramRunner.Format("select 1\nGO\n-- a\n-- b\nselect 2").Out);
            Assert.Equal(Lines("truncate table dbo.T with (partitions (1))", "", "select 2"), ProgramRunner.Format("truncate table dbo.T with (partitions (1))\nselect 2").Out);
        }

        [Fact]
        public void EachJoinStartsItsOwnLine()
        {
            Assert.Equal(Lines("select *", "from a", "inner join b on a.id = b.id", "left join c on c.id = b.id"),
                ProgramRunner.Format("select * from a inner join b on a.id = b.id left join c on c.id = b.id").Out);
        }

        [Fact]
        public void ParenthesesTakeNoStrayOrMissingSpaces()
        {
            // getdate() takes no space before its parentheses while values gains one before (1,
            // and the row list breaks after each comma.
            Assert.Equal(Lines("insert into t (a,", "b)", "values (1, getdate()),", "(2, 'x');"),
                ProgramRunner.Format("insert into t (a, b) values (1, getdate()), (2, 'x');").Out);
            // identity(1,1) gains a space after its comma but none before its opening parenthesis.
            Assert.Equal(Lines("create table t (id int identity(1, 1) not null,", "n varchar(10) null)"),
                ProgramRunner.Format("create table t (id int identity(1,1) not null, n varchar(10) null)").Out);
        }
    }
}

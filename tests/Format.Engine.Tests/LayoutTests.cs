using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Format.Engine.Tests
{
    public class LayoutTests
    {
        private static List<string> Tokens(string script)
        {
            var tokens = new TSql150Parser(true).GetTokenStream(new StringReader(script), out var errors);
            Assert.Empty(errors);
            return tokens.Where(t => t.TokenType != TSqlTokenType.WhiteSpace && t.TokenType != TSqlTokenType.EndOfFile)
                .Select(t => t.Text).ToList();
        }

        /// <summary>
        /// Formats the script by the Default style and checks that every non-whitespace token is
        /// kept in order.
        /// </summary>
        private static string Format(string script, string styleName = "Default")
        {
            var result = ProgramRunner.Format(script, styleName);
            Assert.Equal((0, ""), (result.Code, result.Error));
            Assert.Equal(Tokens(script), Tokens(result.Out));
            return result.Out;
        }

        private static string Lines(params string[] lines) => string.Join("\n", lines);

        [Fact]
        public void QuerySpecificationsAreLaidOutWhereverTheyStand()
        {
            Assert.Equal(Lines("select o.Id", "from dbo.Orders o", "where o.CustomerId in (select c.Id", "                       from dbo.Customers c", "                       where c.Region = 'West')"),
                Format("select o.Id from dbo.Orders o where o.CustomerId in (select c.Id from dbo.Customers c where c.Region = 'West')"));
            Assert.Equal(Lines("with recent as (select Id", "                from dbo.Orders)", "select Id", "from recent"),
                Format("with recent as (select Id from dbo.Orders) select Id from recent"));
            Assert.Equal(Lines("insert into dbo.Archive (Id)", "select Id", "from dbo.Orders", "where Placed < '2019-01-01'"),
                Format("insert into dbo.Archive (Id) select Id from dbo.Orders where Placed < '2019-01-01'"));
            Assert.Equal(Lines("select Id", "from dbo.A", "union", "select Id", "from dbo.B"), Format("select Id from dbo.A union select Id from dbo.B"));
            Assert.Equal(Lines("if exists (select 1", "           from dbo.Orders)", "    print 'yes'"), Format("if exists (select 1 from dbo.Orders) print 'yes'"));
        }

        [Fact]
        public void SecurityPolicyPredicatesTakeALineEach()
        {
            Assert.Equal(Lines("create security policy dbo.SalesFilter", "add filter predicate dbo.fn_p(SalesRepId) on dbo.Customers,",
                    "add block predicate dbo.fn_p(SalesRepId) on dbo.Customers after insert", "with (state = on)"),
                Format("create security policy dbo.SalesFilter add filter predicate dbo.fn_p(SalesRepId) on dbo.Customers, add block predicate dbo.fn_p(SalesRepId)on dbo.Customers after insert with (state = on)"));
        }

        [Fact]
        public void ColumnEncryptionKeyValuesAreLaidOutWithTheirParameters()
        {
            var output = Format("create column encryption key K with values (column_master_key = M1, algorithm = 'RSA_OAEP', encrypted_value = 0x01), (column_master_key = M2, algorithm = 'RSA_OAEP', encrypted_value = 0x02)");

            Assert.StartsWith(Lines("create column encryption key K with values", "(column_master_key = M1,", "algorithm = 'RSA_OAEP',", "encrypted_value = 0x01),"), output);
            Assert.EndsWith(Lines("column_master_key = M2,", "algorithm = 'RSA_OAEP',", "encrypted_value = 0x02)"), output);
        }

        [Fact]
        public void InlineTableValuedFunctionsFormatWithAndWithoutParentheses()
        {
            Assert.Equal(Lines("create function dbo.f (@c int)", "       returns table", "       as", "return (select Id", "        from dbo.Orders", "        where CustomerId = @c)"),
                Format("create function dbo.f(@c int) returns table as return (select Id from dbo.Orders where CustomerId = @c)"));
            Assert.EndsWith(Lines("return select Id", "       from dbo.Orders"), Format("create function dbo.g() returns table as return select Id from dbo.Orders"));
        }
    }
}

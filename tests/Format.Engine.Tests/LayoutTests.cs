/*
 * Checks the layout of many statement kinds through a local Format helper. Besides returning the
 * output, that helper asserts a zero exit code, empty standard error and the same sequence of
 * non-whitespace tokens before and after formatting. A layout change therefore cannot drop, add or
 * reorder a token unnoticed. Some tests first save a user style into ProgramRunner.StylesFolder
 * and pass its name. s_Families holds scripts from many statement families, each formatted both by
 * Default and by a style with every Indent and VerticallyAlign option on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Format.Engine.Formatting.Options;
using Format.Engine.Loader;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;
using static Format.Engine.Tests.ProgramRunner;

namespace Format.Engine.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// Tokenizes with the SQL Server 2019 parser with quoted identifiers on. Every token but
        /// whitespace and end of file is kept, so comments count while line breaks and spacing do
        /// not. A script with lexing errors fails the test here.
        /// </summary>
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
            // Code and Error are compared as one tuple, so a failing run shows both in a single
            // assertion message.
            Assert.Equal((0, ""), (result.Code, result.Error));
            // Comparing token lists catches text the layout lost, doubled or merged; for example,
            // 'a,b' run together into 'ab' would give one token instead of three.
            Assert.Equal(Tokens(script), Tokens(result.Out));
            return result.Out;
        }

        [Fact]
        public void QuerySpecificationsAreLaidOutWhereverTheyStand()
        {
            // The subquery inside in (...) is laid out like a top-level query: its from and where
            // sit 23 columns in, the length of "where o.CustomerId in (", under its select.
            Assert.Equal(Lines("select o.Id", "from dbo.Orders o", "where o.CustomerId in (select c.Id", "                       from dbo.Customers c", "                       where c.Region = 'West')"),
                Format("select o.Id from dbo.Orders o where o.CustomerId in (select c.Id from dbo.Customers c where c.Region = 'West')"));
            // The CTE body's from is indented 16 columns, the length of "with recent as (", so it
            // lines up under select.
            Assert.Equal(Lines("with recent as (select Id", "                from dbo.Orders)", "select Id", "from recent"),
                Format("with recent as (select Id from dbo.Orders) select Id from recent"));
            // The select that feeds an insert starts at the left margin, with each of its clauses
            // on its own line.
            Assert.Equal(Lines("insert into dbo.Archive (Id)", "select Id", "from dbo.Orders", "where Placed < '2019-01-01'"),
                Format("insert into dbo.Archive (Id) select Id from dbo.Orders where Placed < '2019-01-01'"));
            // union stands alone on a line between the two queries.
            Assert.Equal(Lines("select Id", "from dbo.A", "union", "select Id", "from dbo.B"), Format("select Id from dbo.A union select Id from dbo.B"));
            // The subquery's from sits 11 columns in, the length of "if exists (", and the
            // statement governed by if is indented four spaces.
            Assert.Equal(Lines("if exists (select 1", "           from dbo.Orders)", "    print 'yes'"), Format("if exists (select 1 from dbo.Orders) print 'yes'"));
        }

        [Fact]
        public void SecurityPolicyPredicatesTakeALineEach()
        {
            // Each predicate starts its own line with the comma left at the end of the first. The
            // input's "dbo.fn_p(SalesRepId)on" gains a space before on.
            Assert.Equal(Lines("create security policy dbo.SalesFilter", "add filter predicate dbo.fn_p(SalesRepId) on dbo.Customers,",
                    "add block predicate dbo.fn_p(SalesRepId) on dbo.Customers after insert", "with (state = on)"),
                Format("create security policy dbo.SalesFilter add filter predicate dbo.fn_p(SalesRepId) on dbo.Customers, add block predicate dbo.fn_p(SalesRepId)on dbo.Customers after insert with (state = on)"));
        }

        [Fact]
        public void ColumnEncryptionKeyValuesAreLaidOutWithTheirParameters()
        {
            // Only the start and the end of the output are compared, so the lines between the two
            // value groups go unchecked.
            var output = Format("create column encryption key K with values (column_master_key = M1, algorithm = 'RSA_OAEP', encrypted_value = 0x01), (column_master_key = M2, algorithm = 'RSA_OAEP', encrypted_value = 0x02)");

            Assert.StartsWith(Lines("create column encryption key K with values", "(column_master_key = M1,", "algorithm = 'RSA_OAEP',", "encrypted_value = 0x01),"), output);
            Assert.EndsWith(Lines("column_master_key = M2,", "algorithm = 'RSA_OAEP',", "encrypted_value = 0x02)"), output);
        }

        [Fact]
        public void InlineTableValuedFunctionsFormatWithAndWithoutParentheses()
        {
            // With parentheses, returns and as are indented 7 columns, the length of "create ".
            // The body's from and where sit 8 columns in, after "return (". dbo.f also gains a
            // space before its parameter list.
            Assert.Equal(Lines("create function dbo.f (@c int)", "       returns table", "       as", "return (select Id", "        from dbo.Orders", "        where CustomerId = @c)"),
                Format("create function dbo.f(@c int) returns table as return (select Id from dbo.Orders where CustomerId = @c)"));
            // Without parentheses, the body lines up 7 columns in, after "return ".
            Assert.EndsWith(Lines("return select Id", "       from dbo.Orders"), Format("create function dbo.g() returns table as return select Id from dbo.Orders"));
        }

        [Fact]
        public void OptionsAndColumnClausesBreakAtTheirOwnKeywords()
        {
            // VerticallyAlignListItems is on only in this saved style; the second and third
            // asserts below use Default.
            var style = new LayoutOptions { Name = "Aligned lists", OptionsVersion = LayoutOptions.CurrentOptionsVersion, VerticallyAlignListItems = true };
            new StylesManager(ProgramRunner.StylesFolder).SaveStyle(style);

            // With aligned lists, each SET option after the first goes on its own line, indented
            // four spaces.
            Assert.Equal(Lines("ALTER DATABASE d", "SET AUTO_UPDATE_STATISTICS ON,", "    AUTO_SHRINK OFF,", "    AUTO_CLOSE OFF;"),
                Format("ALTER DATABASE d SET AUTO_UPDATE_STATISTICS ON, AUTO_SHRINK OFF, AUTO_CLOSE OFF;", "Aligned lists"));
            // Under Default, the WITH options break after each comma with no indent.
            Assert.Equal(Lines("ALTER SERVICE MASTER KEY", "WITH NEW_ACCOUNT = 'domain\\user',", "NEW_PASSWORD = 'Pass123!'"),
                Format("ALTER SERVICE MASTER KEY WITH NEW_ACCOUNT = 'domain\\user', NEW_PASSWORD = 'Pass123!'"));
            // The long column definition wraps before "not for replication" onto an indented
            // continuation line, and identity(1,1) gains a space after its comma.
            Assert.Equal(Lines("create table dbo.Orders (identifierColumnWithLongName bigint not null identity(1, 1)", "                             not for replication)"),
                Format("create table dbo.Orders (identifierColumnWithLongName bigint not null identity(1,1) not for replication)"));
        }

        /// <summary>
        /// Each entry packs one statement family, several statements separated by semicolons or GO,
        /// so one Format call walks many layout paths. For these entries only the tokens, exit code
        /// and error are checked.
        /// </summary>
        private static readonly string[] s_Families =
        {
            "SELECT TOP (10) a.Id, b.Name AS BName, COUNT(*) AS Cnt, CASE WHEN a.X = 1 THEN 'one' ELSE 'many' END AS Kind, CAST(a.Y AS varchar(10)) AS Y, ROW_NUMBER() OVER (PARTITION BY b.Name ORDER BY a.Id DESC) AS rn FROM dbo.A AS a INNER JOIN dbo.B b ON a.Id = b.AId WHERE a.X > 5 GROUP BY a.Id, b.Name, a.X, a.Y HAVING COUNT(*) > 1 ORDER BY a.Id;",
            "SELECT d.a, (SELECT MAX(b) FROM dbo.U WHERE U.a = d.a) AS mb FROM (SELECT a FROM dbo.T WHERE b = 1) AS d CROSS APPLY (SELECT b FROM dbo.U) x WHERE d.a IN (SELECT a FROM dbo.V EXCEPT SELECT a FROM dbo.W);",
            "INSERT INTO dbo.T (a, b) VALUES (1, 'x'), (2, DEFAULT); UPDATE t SET t.a = s.a FROM dbo.T t INNER JOIN dbo.S s ON s.Id = t.Id WHERE s.Flag = 1; DELETE FROM dbo.T WHERE Id = 1;",
            "MERGE INTO dbo.T AS t USING dbo.S AS s ON t.Id = s.Id WHEN MATCHED THEN UPDATE SET t.a = s.a WHEN NOT MATCHED BY TARGET THEN INSERT (Id, a) VALUES (s.Id, s.a) WHEN NOT MATCHED BY SOURCE THEN DELETE OUTPUT $action, inserted.Id;",
            "CREATE TABLE dbo.T (Id int IDENTITY(1, 1) NOT NULL CONSTRAINT PK_T PRIMARY KEY, Amount decimal(10, 2) NOT NULL CONSTRAINT CK_Amt CHECK (Amount >= 0), Total AS (Amount * 2) PERSISTED, ParentId int NULL, CONSTRAINT FK_T_P FOREIGN KEY (ParentId) REFERENCES dbo.T (Id)); ALTER TABLE dbo.T ADD c int NULL; DROP TABLE IF EXISTS dbo.T, dbo.U;",
            "CREATE UNIQUE NONCLUSTERED INDEX IX_T ON dbo.T (a ASC, b DESC) INCLUDE (c, d) WHERE a > 0 WITH (FILLFACTOR = 80, ONLINE = ON) ON [PRIMARY];",
            "CREATE VIEW dbo.V WITH SCHEMABINDING AS SELECT a, b FROM dbo.T WHERE a > 0 WITH CHECK OPTION;",
            "CREATE PROCEDURE dbo.P @a int, @b nvarchar(50) = N'x', @c int OUTPUT AS BEGIN SET NOCOUNT ON; SELECT @c = COUNT(*) FROM dbo.T WHERE a = @a; END;",
            "CREATE FUNCTION dbo.F (@a int) RETURNS @t TABLE (x int NOT NULL) AS BEGIN INSERT INTO @t (x) VALUES (@a); RETURN; END;",
            "CREATE AGGREGATE dbo.Agg (@v int) RETURNS int EXTERNAL NAME a1.[Agg];",
            "CREATE TRIGGER dbo.TR ON dbo.T AFTER INSERT, UPDATE AS BEGIN UPDATE dbo.T SET b = 1 WHERE Id = 1; END;",
            "CREATE SCHEMA s AUTHORIZATION dbo;\nGO\nCREATE USER u1 FOR LOGIN l1 WITH DEFAULT_SCHEMA = dbo; CREATE ROLE r1 AUTHORIZATION dbo; ALTER ROLE r1 ADD MEMBER u1;",
            "CREATE CERTIFICATE c1 ENCRYPTION BY PASSWORD = 'pw' WITH SUBJECT = 'subj', EXPIRY_DATE = '2030-01-01'; CREATE CREDENTIAL cr1 WITH IDENTITY = 'user', SECRET = 'pw'; CREATE SYMMETRIC KEY sk WITH ALGORITHM = AES_256 ENCRYPTION BY CERTIFICATE c1;",
            "CREATE QUEUE dbo.Q WITH STATUS = ON, ACTIVATION (PROCEDURE_NAME = dbo.P, MAX_QUEUE_READERS = 2, EXECUTE AS SELF); CREATE SERVICE S1 ON QUEUE dbo.Q ([//c1]); CREATE BROKER PRIORITY bp FOR CONVERSATION SET (CONTRACT_NAME = ANY, PRIORITY_LEVEL = DEFAULT);",
            "CREATE DATABASE D3 ON (NAME = d3, FILENAME = 'c:\\d3.mdf') WITH TRUSTWORTHY OFF; SELECT (1); UPDATE STATISTICS dbo.T st1 WITH SAMPLE 50 PERCENT; UPDATE STATISTICS dbo.T WITH RESAMPLE;",
            "CREATE PROCEDURE dbo.P5 WITH NATIVE_COMPILATION, SCHEMABINDING AS BEGIN ATOMIC WITH (TRANSACTION ISOLATION LEVEL = SNAPSHOT, LANGUAGE = N'us_english') SELECT 1; END;",
            "WHILE @i < 10 BEGIN SET @i += 1; IF @i = 5 CONTINUE ELSE PRINT @i; END; BEGIN TRY BEGIN TRANSACTION; COMMIT TRANSACTION; END TRY BEGIN CATCH ROLLBACK TRANSACTION; THROW; END CATCH;",
            "DECLARE cur CURSOR LOCAL FAST_FORWARD FOR SELECT Id FROM dbo.T; OPEN cur; FETCH NEXT FROM cur INTO @id; CLOSE cur; DEALLOCATE cur; EXEC dbo.P @a = 1, @c = @out OUTPUT;",
            "BACKUP DATABASE D1 TO DISK = 'c:\\d1.bak' WITH INIT, STATS = 10; RESTORE DATABASE D1 FROM DISK = 'c:\\d1.bak' WITH MOVE 'D1_dat' TO 'c:\\d1.mdf', REPLACE; BACKUP MASTER KEY TO FILE = 'c:\\mk.key' ENCRYPTION BY PASSWORD = 'pw';",
            "GRANT SELECT, UPDATE (a, b) ON dbo.T TO u1 WITH GRANT OPTION; DENY DELETE ON OBJECT::dbo.T TO u1 CASCADE; REVOKE VIEW DEFINITION ON DATABASE::D1 FROM public;"
        };

        [Fact]
        public void EveryStatementFamilyKeepsItsTokens()
        {
            // Commas go first, and reflection turns on every bool option whose name starts with
            // Indent or VerticallyAlign, so each such option is covered without being listed here.
            var style = new LayoutOptions { Name = "Aligned", OptionsVersion = LayoutOptions.CurrentOptionsVersion, PlaceCommasBeforeListItems = true };
            foreach (var property in typeof(LayoutOptions).GetProperties().Where(p => p.PropertyType == typeof(bool) && (p.Name.StartsWith("Indent") || p.Name.StartsWith("VerticallyAlign"))))
            {
                property.SetValue(style, true);
            }
            // The style is saved to the user styles folder before any run names it.
            new StylesManager(ProgramRunner.StylesFolder).SaveStyle(style);

            // Every script goes through both Default and Aligned; the Format helper fails the test
            // on any lost, added or reordered token.
            foreach (var script in s_Families)
            {
                Format(script);
                Format(script, "Aligned");
            }

            // Under Default, each certificate clause starts its own line and the WITH list breaks
            // after its comma.
            Assert.Equal(Lines("CREATE CERTIFICATE c1", "ENCRYPTION BY PASSWORD = 'pw'", "WITH SUBJECT = 'subj',", "EXPIRY_DATE = '2030-01-01';"),
                Format("CREATE CERTIFICATE c1 ENCRYPTION BY PASSWORD = 'pw' WITH SUBJECT = 'subj', EXPIRY_DATE = '2030-01-01';"));
            // With commas first and aligned lists, the second table goes on its own line with its
            // comma one column left of dbo.T, so the two names line up.
            Assert.Equal(Lines("DROP TABLE IF EXISTS dbo.T", "                    ,dbo.U;"), Format("DROP TABLE IF EXISTS dbo.T, dbo.U;", "Aligned"));
            // Statements inside TRY and CATCH are indented four spaces, an empty line separates
            // BEGIN TRANSACTION from the update, and the statement under IF is indented four more.
            Assert.Equal(Lines("BEGIN TRY", "    BEGIN TRANSACTION;", "", "    UPDATE dbo.T", "    SET a = 1", "    WHERE Id = 1;", "END TRY", "BEGIN CATCH", "    IF @@TRANCOUNT > 0", "        ROLLBACK TRANSACTION;", "END CATCH;"),
                Format("BEGIN TRY BEGIN TRANSACTION; UPDATE dbo.T SET a = 1 WHERE Id = 1; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION; END CATCH;"));
        }
    }
}

/*
 * Adds alignment rules for database options inside ALTER DATABASE that carry their own
 * parenthesised settings. Each handler finds the option's keyword token, such as FILESTREAM or
 * QUERY_STORE. It then aligns the parenthesised content to that token, either through the
 * parenthesis provider directly or through the parenthesised list provider, which wraps a list
 * provider and that same parenthesis provider. Every handler that aligns content adds nothing when
 * the option has no inner settings. Change tracking details only get a rule for their equals sign.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterDatabaseOptionRuleProvider : IRuleProvider<AutoCreateStatisticsDatabaseOption>,
        IRuleProvider<ChangeTrackingDatabaseOption>, IRuleProvider<ChangeTrackingOptionDetail>,
        IRuleProvider<FileStreamDatabaseOption>, IRuleProvider<QueryStoreDatabaseOption>,
        IRuleProvider<RemoteDataArchiveDatabaseOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public AlterDatabaseOptionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // A single parenthesis provider is shared: it is used directly and is also passed into
            // the parenthesised list provider, so both paths use the same create/alter settings.
            _parenthesisRuleProvider = ParenthesisRuleProvider.ForCreateAlterStatement(_alignments, _options);

            var listRuleProvider = ListRuleProvider.ForCreateAlterStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options, listRuleProvider,
                _parenthesisRuleProvider);
        }

        public void ProvideFor(AutoCreateStatisticsDatabaseOption fragment)
        {
            // Only when INCREMENTAL is present does the code look for the surrounding parentheses;
            // the plain option adds no rule.
            if (fragment.HasIncremental)
            {
                var token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken(new[]
                {
                    "AUTO_CREATE_STATISTICS"
                });
                // The parenthesis pair around the option's content supplies the start and end
                // tokens, and the AUTO_CREATE_STATISTICS keyword is the anchor they align to.
                var tokenRange = fragment.ContainingParentheses();
                _parenthesisRuleProvider.AlignTo(tokenRange.Start, tokenRange.End, fragment, token);
            }
        }

        public void ProvideFor(ChangeTrackingDatabaseOption fragment)
        {
            if (fragment.Details.Any())
            {
                var token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("CHANGE_TRACKING");
                // The details are aligned as one parenthesised group anchored on the
                // CHANGE_TRACKING keyword.
                _parenthesisRuleProvider.AlignTo(fragment.Details, token);
            }
        }

        public void ProvideFor(ChangeTrackingOptionDetail fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(FileStreamDatabaseOption fragment)
        {
            var token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("FILESTREAM");
            var options = new List<TSqlFragment>();
            // Each setting that is present is turned into a fragment built from a token range
            // starting at its keyword, so the list provider can treat it like any other list item.
            if (fragment.NonTransactedAccess != null)
            {
                var fakeFragment = new TokenRange(fragment.GetNonWhitespaceTokens()
                    .FirstIdentifierToken("NON_TRANSACTED_ACCESS")).AsFakeFragment(fragment.ScriptTokenStream);
                options.Add(fakeFragment);
            }

            if (fragment.DirectoryName != null)
            {
                var fakeFragment = new TokenRange(fragment.GetNonWhitespaceTokens()
                    .FirstIdentifierToken("DIRECTORY_NAME")).AsFakeFragment(fragment.ScriptTokenStream);
                options.Add(fakeFragment);
            }

            // The two settings can appear in either order in the script, so sorting by start
            // offset restores source order: DIRECTORY_NAME at offset 40 and NON_TRANSACTED_ACCESS
            // at offset 70 end up with DIRECTORY_NAME first.
            options = options.OrderBy(x => x.StartOffset).ToList();
            if (options.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(options, token);
            }
        }

        public void ProvideFor(QueryStoreDatabaseOption fragment)
        {
            var token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("QUERY_STORE");
            // When QUERY_STORE has no inner options, no list alignment is added.
            if (fragment.Options.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(fragment.Options, token);
            }
        }

        public void ProvideFor(RemoteDataArchiveDatabaseOption fragment)
        {
            var token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("REMOTE_DATA_ARCHIVE");

            if (fragment.Settings.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(fragment.Settings, token);
            }
        }
    }
}

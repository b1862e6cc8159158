/*
 * Loads the built-in styles, which are stored as UTF-8 XML byte arrays in an invariant-culture
 * resource set. Each style is deserialized, upgraded to the current options version and flagged as
 * embedded. The list is built on the first request and then cached, sorted by name, for the
 * lifetime of the instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Format.Engine.Formatting.Options;

namespace Format.Engine.Loader
{
    public class EmbeddedStylesManager
    {
        /// <summary>
        /// Null until the first GetEmbeddedStyles call; after that it holds the sorted list and is
        /// never rebuilt.
        /// </summary>
        private IList<LayoutOptions> _embeddedStyles;

        public LayoutOptions GetEmbeddedStyle(string name)
        {
            // Returns null when no style has exactly this name; string == is an ordinal,
            // case-sensitive comparison.
            return GetEmbeddedStyles().FirstOrDefault(options => options.Name == name);
        }

        public IEnumerable<LayoutOptions> GetEmbeddedStyles()
        {
            if (_embeddedStyles == null)
            {
                _embeddedStyles = GetEmbeddedStylesInternal().OrderBy(options => options.Name).ToList();
            }
            return _embeddedStyles;
        }

        private static IEnumerable<LayoutOptions> GetEmbeddedStylesInternal()
        {
            // Only the invariant-culture set is read, with no fallback to parent cultures; an
            // entry value that is not a byte[] becomes null through the as cast.
            var styles = EmbeddedStyles.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)
                .OfType<DictionaryEntry>().Select(entry => entry.Value as byte[]);

            var optionsUpgrader = new LayoutOptionsUpgrader();

            foreach (var style in styles)
            {
                var layoutOptions = LayoutOptionsSerializer.Deserialize(Encoding.UTF8.GetString(style));
                optionsUpgrader.DoUpgrade(layoutOptions);
                layoutOptions.IsEmbeddedStyle = true;
                // The iterator is lazy, so deserialization or upgrade errors surface only when
                // GetEmbeddedStyles enumerates it with ToList.
                yield return layoutOptions;
            }
        }
    }
}

// Stand-in for the maker's usage-reporting service: nothing leaves the machine. Reported events
// are kept, and Flush appends each as one line (event name and the values it carries) to
// usage-events.log beside the styles folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RedGate.SqlPrompt.Metadata;
using RedGate.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using RedGate.SQLPrompt.UsageReporting.UsageData.Reporting;

namespace RedGate.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    /// <summary>
    /// UsageReporter adds each event made by the factory to one static list, Pending, which every
    /// reporter shares. Flush does nothing when that list is empty. Otherwise it creates the parent
    /// folder of the styles path, appends one line per event and clears the list, so events stay in
    /// memory until the next Flush. Describe renders nested dictionaries as {key=value, ...} in the
    /// invariant culture.
    /// </summary>
    public enum HostEnvironment
    {
        ADS
    }

    public interface IFeatureReportingPayload
    {
        IDictionary<string, object> ToDictionary();
    }

    public sealed class FeatureUsageEventType
    {
        public FeatureUsageEventType(string name, IDictionary<string, object> values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; }

        public IDictionary<string, object> Values { get; }
    }

    public static class FeatureUsageEventTypeFactory
    {
        /// <summary>
        /// Every event is kept for the one host there is here, so the host is not recorded.
        /// </summary>
        public static void SetHostEnvironment(HostEnvironment host)
        {
        }

        public static FeatureUsageEventType EnvironmentInfo(IFeatureReportingPayload payload) =>
            new FeatureUsageEventType("EnvironmentInfo", payload.ToDictionary());

        public static FeatureUsageEventType ActiveFormattingStyleChanged(string styleName) =>
            new FeatureUsageEventType("ActiveFormattingStyleChanged",
                new Dictionary<string, object> { { "style", styleName } });

        public static FeatureUsageEventType FormattingInvoked(IDictionary<string, object> values) =>
            new FeatureUsageEventType("FormattingInvoked", values);
    }
}

namespace RedGate.SQLPrompt.UsageReporting.UsageData.FeatureUsage.Payloads
{
    public sealed class EnvironmentPayload : IFeatureReportingPayload
    {
        private readonly IDictionary<string, object> _values;

        private EnvironmentPayload(IDictionary<string, object> values)
        {
            _values = values;
        }

        public static EnvironmentPayload ForAds(string adsVersion, string extensionVersion) =>
            new EnvironmentPayload(new Dictionary<string, object>
            {
                { "ads_version", adsVersion },
                { "extension_version", extensionVersion }
            });

        public IDictionary<string, object> ToDictionary() => _values;
    }
}

namespace RedGate.SQLPrompt.UsageReporting.UsageData.Reporting
{
    public static class ReportingFormatExtensions
    {
        public static string FormatForReporting(this double value) =>
            value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    public sealed class UsageReporter
    {
        public void ReportFeatureUsage(FeatureUsageEventType eventType) => UsageReportingService.Pending.Add(eventType);
    }

    public static class UsageReportingService
    {
        internal static readonly List<FeatureUsageEventType> Pending = new List<FeatureUsageEventType>();

        public static UsageReporter GetUsageReporterForAds() => new UsageReporter();

        public static void Flush()
        {
            if (Pending.Count == 0)
            {
                return;
            }

            var folder = Path.GetDirectoryName(StorageFolders.GetFormattingV2StylesPath());
            Directory.CreateDirectory(folder);
            File.AppendAllLines(Path.Combine(folder, "usage-events.log"),
                Pending.Select(e => e.Name + " " + Describe(e.Values)));
            Pending.Clear();
        }

        private static string Describe(object value) => value is IDictionary dictionary
            ? "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => k + "=" + Describe(dictionary[k]))) + "}"
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

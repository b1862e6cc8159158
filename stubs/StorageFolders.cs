// Working replacement for the maker's storage-folder helper: where the user's styles live.
using System;
using System.IO;

namespace RedGate.SqlPrompt.Metadata
{
    public static class StorageFolders
    {
        public static string GetFormattingV2StylesPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify),
                "Format.Engine", "Styles");
        }
    }
}

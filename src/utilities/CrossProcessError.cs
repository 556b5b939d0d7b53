using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// Used to generate/parse error strings that conform to our
    /// protocol designed for sending error messages cross-process (cross-platform)
    /// </summary>
    public class CrossProcessError
    {
        /// <summary>
        /// The list of known error types.  The string format of the error type
        /// is the same as the enum, so we should redefine these if you want to 
        /// make a different error type.
        /// </summary>
        public enum ErrorType
        {
            ConfigureSettingMissingValue,
            CouldNotFindTool,
            KeyValueCannotBeEmpty,
            NoValueSpecified,
            ProxyEncryptionFailed,
            ProxyNotManual,
            SettingIsReadOnly,
            SettingNotSupported,
            SpecifiedValueInvalid,
            SupportAssistAgentNotInstalled,
            SupportAssistAgentException,
            UnknownKeyForRequest,
            UnrecognizedError,
            ValueMustBeTrueFalse,
            HelpStructureFileNotFound,
            HelpStructureFileAlreadyRegistered,
            HelpStructureFileNotRegistered,
            HelpStructureFileInvalid,
            HelpLocalizationsMissing,
            HelpTopicNotHtml,
            HelpTopicHasNoTitle,
            HelpTopicHasBlacklistedTags
        }

        /// <summary>
        /// Maps an ErrorType to the string format for that error.
        /// {0}, {1}, and {2} mean different parameters that may be passed
        /// to the constructor.  Make sure {n} is not inadvertently mapped
        /// to different settings in the same string.
        /// </summary>
        private static readonly Dictionary<ErrorType, string> ErrorMessages = new Dictionary<ErrorType, string>
        {
             { ErrorType.ConfigureSettingMissingValue, "Must use '{0}' command with '{1}' command"},
             { ErrorType.CouldNotFindTool, "Could not find the requested tool with the given key: {0}" },
             { ErrorType.KeyValueCannotBeEmpty, "Key and value must be non-empty strings" },
             { ErrorType.NoValueSpecified, "No value" },
             { ErrorType.ProxyEncryptionFailed, "Proxy encryption failed" },
             { ErrorType.ProxyNotManual, "Cannot get manual settings because proxy is not configured as 'manual'" },
             { ErrorType.SettingIsReadOnly, "Setting is read-only" },
             { ErrorType.SettingNotSupported, "Setting is not supported: {0}" },
             { ErrorType.SpecifiedValueInvalid, "The specified value is not valid" },
             { ErrorType.SupportAssistAgentNotInstalled, "SupportAssistAgent was not detected as installed" },
             { ErrorType.SupportAssistAgentException, "Executing SupportAssistAgent threw an exception: {0}" },
             { ErrorType.UnknownKeyForRequest, "Unknown key: {0}" },
             { ErrorType.UnrecognizedError, "Unrecognized error" },
             { ErrorType.ValueMustBeTrueFalse, "Value must be TRUE or FALSE" },
             { ErrorType.HelpStructureFileNotFound, "The specified help structure file could not be found: {0}" },
             { ErrorType.HelpStructureFileAlreadyRegistered, "The specified help structure file is already registered: {0}" },
             { ErrorType.HelpStructureFileNotRegistered, "The specified help structure file is not registered: {0}" },
             { ErrorType.HelpStructureFileInvalid, "The specified help structure file is not valid: {0}" },
             { ErrorType.HelpLocalizationsMissing, "The following localized help files are required but could not be found: {0}" },
             { ErrorType.HelpTopicNotHtml, "The following help files are not valid HTML: {0}" },
             { ErrorType.HelpTopicHasNoTitle, "The following help topic files do not specify a title: {0}" },
             { ErrorType.HelpTopicHasBlacklistedTags, "The following help topic files use blacklisted tags: {0}" },
        };

        /// <summary>
        /// Gets the string form of the requested error.
        /// See comments on ErrorMessages for advice on the format string
        /// and parameters.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string GetErrorString(ErrorType error, params object[] args)
        {
            // An enum value with no entry in ErrorMessages falls back to its enum name, which
            // ParseErrorString cannot match back, so it parses as UnrecognizedError.
            string errorFormatString;
            if (!ErrorMessages.TryGetValue(error, out errorFormatString))
            {
                // The "Error:" prefix is what ParseErrorString strips, so both return paths must
                // keep it.
                return "Error:  " + error;
            }
            // string.Format throws FormatException when args has fewer items than the highest {n}
            // in the format string, e.g. SettingNotSupported called with no args.
            return "Error:  " + string.Format(errorFormatString, args);
        }

        /// <summary>
        /// Parses an error string and returns the matching ErrorType.
        /// Does not return parameters specified in the error string.
        /// </summary>
        /// <param name="errorString"></param>
        /// <returns></returns>
        public static ErrorType ParseErrorString(string errorString)
        {
            return ParseErrorString(errorString, out _);
        }

        /// <summary>
        /// Parses an error string and returns the matching ErrorType.
        /// Any of the ErrorString parameters (i.e. {0}) will be returned
        /// in the out parameter.
        /// For example {0} from ProxyCommand.ConfigureSettingMissingValue
        /// will be returned in the out parameter as parameter (i.e. 'set' 
        /// in 'appinstall proxy configure set').
        /// </summary>
        /// <param name="errorString"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static ErrorType ParseErrorString(string errorString, out string parameter)
        {
            parameter = null;
            // Null or empty input never throws; parameter stays null.
            if (string.IsNullOrEmpty(errorString))
            {
                return ErrorType.UnrecognizedError;
            }

            // fixup the error string by removing the "Error:" prefix
            var normalizedErrorString = errorString.Replace("Error:", "").Trim();

            // The first format that matches wins, and the pattern is not anchored, so a short
            // message such as "No value" also matches any longer text containing it; adding a
            // format that is contained in another can change which ErrorType is returned.
            var enumerator = ErrorMessages.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var kvp = enumerator.Current;
                // Only spaces, {0}, {1} and {2} are rewritten; other regex characters in a format
                // (such as a colon-free '.' or parentheses) would be read as regex syntax, so new
                // formats should avoid them.
                var normalizedFormatString =
                    kvp.Value.Replace(" ", "\\s*")   // [Ss]pace must match any kind of white space from platform to platform
                             .Replace("{0}", "(.*)") // capture the first parameter in a regex group
                             .Replace("{1}", ".*")   // just ignore the remaining parameters
                             .Replace("{2}", ".*");

                // A new Regex is built per entry on every call, so parsing costs one compile per
                // known error type.
                var regex = new Regex(normalizedFormatString, RegexOptions.Singleline);
                if (regex.IsMatch(normalizedErrorString))
                {
                    // if the error contains 1 or more parameters,
                    // we need to pull out the first and return it to the caller
                    var groups = regex.Match(normalizedErrorString).Groups;
                    // Formats without {0} have only group 0, so parameter stays null; with "{0}"
                    // then "{1}", the greedy (.*) may swallow text meant for {1}.
                    if (groups.Count > 1)
                    {
                        parameter = groups[1].ToString();  // group 0 is the whole match, group 1 is the first parameter
                    }

                    // A match that needs no parameter still returns the key; ErrorType order in
                    // the enum has no effect here, only dictionary enumeration order.
                    return kvp.Key;
                }
            }

            return ErrorType.UnrecognizedError;
        }
    }
}

/*
 * Builds and checks the argument strings used to launch notifications. The builders produce
 * "protocol: action value..." text whose space-separated tokens line up with the index constants:
 * token 0 is the protocol, token 1 the action, and tokens 2 and 3 the type values or Base64 XML.
 * The validators and getters take those tokens as a string array, parse them case-insensitively
 * with Enum.TryParse, and return false or Unknown instead of throwing. Extended key:value pairs
 * follow a "-ext" token and are read back into a dictionary, from which the launch time is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torritix.Obviria.FrameworkCore.Xml;
using System.Xml;


namespace Torritix.Obviria.FrameworkCore.Utility
{
    public class ArgumentHelper
    {
        /// <summary>
        /// Minimum token counts per action: create and recreate need the protocol, the action and
        /// one value, while execute needs the protocol, the action and two values.
        /// </summary>
        private const int CREATE_NOTIFICATION_ARGS_LENGTH = 3;
        private const int EXECUTE_NOTIFICATION_ARGS_LENGTH = 4;
        private const int RECREATE_NOTIFICATION_ARGS_LENGTH = 3;
        private const int PROTOCOL_INDEX = 0;
        private const int ARG1_INDEX = 1;
        private const int ARG2_INDEX = 2;
        private const int ARG3_INDEX = 3;
        private const string EXTENDED_ARGUMENT_DELIMITER = "-ext";

        public static string BuildNotificationArgsString(string protocol,
            ActionArgument action,
            NotificationType notificationType)
        {
            // For example, protocol "p", action Create and a notification type T give "p: Create
            // T".
            return string.Format("{0}: {1} {2}", protocol, action, notificationType);
        }

        public static string AddExtendedArgsToNotificationArgsString(string notificationArgs, Dictionary<ExtendedArguments, object> extendedArguments)
        {
            // For example, "p: Create T " with a LaunchTime entry of v becomes "p: Create T -ext
            // LaunchTime:v". A null dictionary still appends the "-ext" token with nothing after
            // it, and null args leave the string starting with "-ext".
            notificationArgs = notificationArgs?.Trim();

            var formatted = extendedArguments == null ? null : extendedArguments.Select(kvp => string.Format("{0}:{1}", kvp.Key, kvp.Value));
            return (notificationArgs + " " + EXTENDED_ARGUMENT_DELIMITER + " " + string.Join(" ", formatted ?? new string[0])).Trim();
        }
        
        public static string BuildNotificationArgsString(string protocol,
            ActionArgument action,
            ToastType toastType,
            NotificationExecuteType notificationExecuteType)
        {
            return string.Format("{0}: {1} {2} {3}", protocol, action, toastType, notificationExecuteType);
        }

        public static string BuildNotificationArgsString(string protocol,
            ActionArgument action,
            string xmlDoc)
        {
            // The XML is encoded as UTF-8 and then Base64, so it forms a single token without
            // spaces; IsValidReCreateNotificationArgs reverses both steps.
            string xdb64encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlDoc));
            return string.Format("{0}: {1} {2}", protocol, action, xdb64encoded);
        }

        public static bool IsValidNotificationArgs(string[] notificationArgs)
        {
            // True if the array fits any of the three shapes; each check also requires its own
            // action in token 1.
            return IsValidCreateNotificationArgs(notificationArgs) || IsValidExecuteNotificationArgs(notificationArgs) || IsValidReCreateNotificationArgs(notificationArgs);
        }

        public static bool IsValidCreateNotificationArgs(string[] notificationArgs)
        {
            if (notificationArgs == null)
                return false;

            if (notificationArgs.Length < CREATE_NOTIFICATION_ARGS_LENGTH)
                return false;

            ActionArgument action;
            // Enum.TryParse also accepts numeric text, so a digit string in this token can parse
            // as an action.
            if (!Enum.TryParse(notificationArgs[ARG1_INDEX], true, out action) || action != ActionArgument.Create)
            {
                return false;
            }

            NotificationType notificationType;
            // The check only requires that this token parses; the parsed value is discarded.
            if (!Enum.TryParse(notificationArgs[ARG2_INDEX], true, out notificationType))
            {
                return false;
            }

            return true;
        }

        public static bool IsValidExecuteNotificationArgs(string[] notificationArgs)
        {
            if (notificationArgs == null)
                return false;

            if (notificationArgs.Length < EXECUTE_NOTIFICATION_ARGS_LENGTH)
                return false;

            ActionArgument action;
            if (!Enum.TryParse(notificationArgs[ARG1_INDEX], true, out action) || action != ActionArgument.Execute)
            {
                return false;
            }

            ToastType toastType;
            if (!Enum.TryParse(notificationArgs[ARG2_INDEX], true, out toastType))
            {
                return false;
            }

            NotificationExecuteType notificationExecuteType;
            if (!Enum.TryParse(notificationArgs[ARG3_INDEX], true, out notificationExecuteType))
            {
                return false;
            }

            return true;
        }

        public static bool IsValidReCreateNotificationArgs(string[] notificationArgs)
        {
            if (notificationArgs == null)
                return false;

            if (notificationArgs.Length < RECREATE_NOTIFICATION_ARGS_LENGTH)
                return false;

            ActionArgument action;
            if (!Enum.TryParse(notificationArgs[ARG1_INDEX], true, out action) || action != ActionArgument.ReCreate)
            {
                return false;
            }


            // The token is percent-unescaped first, so Base64 characters such as '+', '/' and '='
            // may arrive URL-encoded.
            string base64Encoded = Uri.UnescapeDataString(notificationArgs[ARG2_INDEX]);
            string xmlContent;
            try
            {
                xmlContent = Encoding.UTF8.GetString(Convert.FromBase64String(base64Encoded));
            }
            catch (FormatException)
            {
                // Text that is not Base64 is not valid recreate arguments.
                return false;
            }

            XmlDocument xmlDoc;
            // The arguments are valid only if the decoded text also parses as XML through
            // TolerantXmlTextReader.
            if (!TolerantXmlTextReader.TryParseXml(xmlContent, out xmlDoc))
            {
                return false;
            }

            return true;
        }

        public static ActionArgument GetActionArgument(string[] arguments)
        {
            if (arguments == null)
                return ActionArgument.Unknown;

            // A short array returns Unknown instead of throwing; each getter below has the same
            // guard for its own index.
            if (ARG1_INDEX >= arguments.Length)
                return ActionArgument.Unknown;

            ActionArgument action;
            if (Enum.TryParse(arguments[ARG1_INDEX], true, out action))
            {
                return action;
            }
            return ActionArgument.Unknown;
        }

        public static NotificationType GetNotificationType(string[] arguments)
        {
            if (arguments == null)
                return NotificationType.Unknown;

            if (ARG2_INDEX >= arguments.Length)
                return NotificationType.Unknown;

            NotificationType notificationType;
            if (Enum.TryParse(arguments[ARG2_INDEX], true, out notificationType))
            {
                return notificationType;
            }
            return NotificationType.Unknown;
        }

        public static ToastType GetToastType(string[] arguments)
        {
            if (arguments == null)
                return ToastType.Unknown;

            // ToastType reads the same token 2 as NotificationType; which reading applies depends
            // on the action in token 1.
            if (ARG2_INDEX >= arguments.Length)
                return ToastType.Unknown;

            ToastType toastType;
            if (Enum.TryParse(arguments[ARG2_INDEX], true, out toastType))
            {
                return toastType;
            }
            return ToastType.Unknown;
        }

        public static NotificationExecuteType GetNotificationExecuteType(string[] arguments)
        {
            if (arguments == null)
                return NotificationExecuteType.Unknown;

            if (ARG3_INDEX >= arguments.Length)
                return NotificationExecuteType.Unknown;

            NotificationExecuteType notificationExecuteType;
            if (Enum.TryParse(arguments[ARG3_INDEX], true, out notificationExecuteType))
            {
                return notificationExecuteType;
            }
            return NotificationExecuteType.Unknown;
        }

        public static string GetReCreateNotificationXml(string[] arguments)
        {

            // Validation has already decoded and parsed the token, and the steps below repeat that
            // work. The decoded XML text is returned, not the parsed document.
            if (!IsValidReCreateNotificationArgs(arguments))
            {
                return null;
            }


            string base64Encoded = Uri.UnescapeDataString(arguments[ARG2_INDEX]);
            string xmlContent = Encoding.UTF8.GetString(Convert.FromBase64String(base64Encoded));

            XmlDocument xmlDoc;
            if (!TolerantXmlTextReader.TryParseXml(xmlContent, out xmlDoc))
            {
                return null;
            }


            return xmlContent;
        }

        public static Dictionary<ExtendedArguments, object> GetExtendedArguments(string[] arguments)
        {
            if (arguments == null)
                return new Dictionary<ExtendedArguments, object>();

            try
            {
                // Everything after the first "-ext" token is read, and without that token the
                // result is empty. For example, {"p:", "Create", "T", "-ext", "LaunchTime:v"}
                // yields one entry.
                List<string> extArgs = arguments.SkipWhile(str => str != EXTENDED_ARGUMENT_DELIMITER).Skip(1).ToList();

                Dictionary<ExtendedArguments, object> dict = new Dictionary<ExtendedArguments, object>();

                foreach (var item in extArgs)
                {
                    // A token without a colon makes split[1] throw, and a repeated key makes Add
                    // throw; either way the catch returns an empty dictionary. Only the first colon
                    // separates key and value, so a value keeps any colons of its own.
                    var split = item.Split(new[] { ':' }, 2);
                    ExtendedArguments extArg;

                    // Keys that are not ExtendedArguments names are skipped, and values are stored
                    // as strings.
                    if (Enum.TryParse(split[0], true, out extArg))
                    {
                        dict.Add(extArg, split[1]);
                    }
                }

                return dict;
            }
            catch (Exception)
            {
                return new Dictionary<ExtendedArguments, object>();
            }
        }
        
        public static bool IsLaunchTimeExtendedArgument(string[] arguments)
        {
            if (arguments == null)
                return false;

            try
            {
                // Parses every extended argument just to test for the LaunchTime key; a malformed
                // list yields an empty dictionary and therefore false.
                return GetExtendedArguments(arguments).Any(ex => ex.Key == ExtendedArguments.LaunchTime);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static DateTime GetLaunchTime(string[] arguments)
        {
            if (arguments == null)
                return DateTime.MinValue;

            try
            {

                // Returns MinValue when the key is missing or its text is not a date;
                // DateTime.TryParse reads the text using the current culture.
                if (!IsLaunchTimeExtendedArgument(arguments))
                    return DateTime.MinValue;

                DateTime launchTime;
                // The value keeps its own colons, so a time such as 12:30 reaches TryParse whole.
                if (DateTime.TryParse((string)GetExtendedArguments(arguments)[ExtendedArguments.LaunchTime], out launchTime))
                {
                    return launchTime;
                }
            }
            catch (Exception)
            {
            }

            return DateTime.MinValue;
        }
    }
}

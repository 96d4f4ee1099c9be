/*
 * Tests for ArgumentHelper and BootTime. ArgumentHelper builds and parses notification argument
 * lists of the form "app: Action Type ...", with optional "-ext Key:Value" tokens at the end.
 * BootTime reports the UTC boot time and compares other times against it. The argument tests
 * round-trip built strings through a split on spaces, then check both the validators and the
 * getters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Torritix.Obviria.FrameworkCore.Utility;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class ArgumentHelperTests
    {
        /// <summary>
        /// Splitting on single spaces works because built strings separate tokens with one space.
        /// The ReCreate test shows that even XML containing a space ends up as a single token.
        /// </summary>
        private static string[] Split(string strArgs) => strArgs.Split(' ');

        [Fact]
        public void CreateAndExecuteArgs_ReadBackWhatWasBuilt()
        {
            // The built string is the app name with a colon, then the action, then the type, so
            // Create with Unknown splits into three tokens.
            string[] strarrCreate = Split(ArgumentHelper.BuildNotificationArgsString("app", ActionArgument.Create, NotificationType.Unknown));
            string[] strarrExecute = Split(ArgumentHelper.BuildNotificationArgsString("app", ActionArgument.Execute, ToastType.Unknown, NotificationExecuteType.Unknown));

            Assert.Equal(new[] { "app:", "Create", "Unknown" }, strarrCreate);
            Assert.True(ArgumentHelper.IsValidNotificationArgs(strarrCreate));
            Assert.Equal(ActionArgument.Create, ArgumentHelper.GetActionArgument(strarrCreate));
            Assert.Equal(NotificationType.Unknown, ArgumentHelper.GetNotificationType(strarrCreate));

            // Execute carries two type tokens, a toast type and an execute type, so the Create
            // validator rejects it.
            Assert.True(ArgumentHelper.IsValidExecuteNotificationArgs(strarrExecute));
            Assert.False(ArgumentHelper.IsValidCreateNotificationArgs(strarrExecute));
            Assert.Equal(ActionArgument.Execute, ArgumentHelper.GetActionArgument(strarrExecute));
            Assert.Equal(ToastType.Unknown, ArgumentHelper.GetToastType(strarrExecute));
            Assert.Equal(NotificationExecuteType.Unknown, ArgumentHelper.GetNotificationExecuteType(strarrExecute));
        }

        [Fact]
        public void Validation_RejectsMissingOrUnknownParts()
        {
            Assert.False(ArgumentHelper.IsValidNotificationArgs(null));
            // Validation fails on null, on too few tokens, on an unknown action, on a type token
            // the enum lacks, and on an unknown Execute type. The getters fall back to Unknown
            // instead of throwing.
            Assert.False(ArgumentHelper.IsValidNotificationArgs(new[] { "app:", "Create" }));
            Assert.False(ArgumentHelper.IsValidNotificationArgs(new[] { "app:", "Delete", "Unknown" }));
            Assert.False(ArgumentHelper.IsValidNotificationArgs(new[] { "app:", "Create", "Banner" }));
            Assert.False(ArgumentHelper.IsValidNotificationArgs(new[] { "app:", "Execute", "Unknown", "Banner" }));
            Assert.Equal(ActionArgument.Unknown, ArgumentHelper.GetActionArgument(new[] { "app:" }));
            Assert.Equal(ActionArgument.Unknown, ArgumentHelper.GetActionArgument(new[] { "app:", "Delete" }));
            Assert.Equal(NotificationExecuteType.Unknown, ArgumentHelper.GetNotificationExecuteType(null));
        }

        [Fact]
        public void ReCreateArgs_CarryWellFormedXmlOnly()
        {
            const string XML = "<toast><text>Hi there</text></toast>";
            // The XML contains a space, yet the built string still splits into three tokens. The
            // XML therefore travels as one encoded token, which GetReCreateNotificationXml decodes
            // back.
            string[] strarrArgs = Split(ArgumentHelper.BuildNotificationArgsString("app", ActionArgument.ReCreate, XML));

            Assert.True(ArgumentHelper.IsValidNotificationArgs(strarrArgs));
            Assert.Equal(XML, ArgumentHelper.GetReCreateNotificationXml(strarrArgs));

            string[] strarrMalformed = Split(ArgumentHelper.BuildNotificationArgsString("app", ActionArgument.ReCreate, "<toast><text></toast>"));
            // Malformed XML is accepted when building but rejected by validation, and the getter
            // returns null. A token that is not valid Base64 is rejected too.
            Assert.False(ArgumentHelper.IsValidReCreateNotificationArgs(strarrMalformed));
            Assert.Null(ArgumentHelper.GetReCreateNotificationXml(strarrMalformed));
            Assert.False(ArgumentHelper.IsValidNotificationArgs(new[] { "app:", "ReCreate", "not base64!" }));
        }

        [Fact]
        public void ExtendedArgs_CarryALaunchTimeWithItsTimeOfDay()
        {
            string strArgs = ArgumentHelper.AddExtendedArgsToNotificationArgsString(
                ArgumentHelper.BuildNotificationArgsString("app", ActionArgument.Create, NotificationType.Unknown),
                new Dictionary<ExtendedArguments, object> { { ExtendedArguments.LaunchTime, "2026-12-14T10:30:00" } });
            string[] strarrArgs = Split(strArgs);

            // Extended arguments are appended after "-ext" as Key:Value tokens. The launch-time
            // value contains colons of its own, yet GetLaunchTime parses it back, time of day
            // included.
            Assert.Equal("app: Create Unknown -ext LaunchTime:2026-12-14T10:30:00", strArgs);
            Assert.True(ArgumentHelper.IsValidNotificationArgs(strarrArgs));
            Assert.True(ArgumentHelper.IsLaunchTimeExtendedArgument(strarrArgs));
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), ArgumentHelper.GetLaunchTime(strarrArgs));
        }

        [Fact]
        public void ExtendedArgs_FallBackToNothingOnBadTokens()
        {
            // With a null dictionary, the result is the input followed by the "-ext" marker alone.
            Assert.Equal("app: -ext", ArgumentHelper.AddExtendedArgsToNotificationArgsString("app: ", null));
            // Key:Value tokens count only after "-ext". A token without a colon, or a key repeated
            // in different case, empties the whole result, while an unknown key is skipped and the
            // known one kept.
            Assert.Empty(ArgumentHelper.GetExtendedArguments(new[] { "app:", "Create", "LaunchTime:2026-12-14" }));
            Assert.Empty(ArgumentHelper.GetExtendedArguments(new[] { "-ext", "LaunchTime" }));
            Assert.Empty(ArgumentHelper.GetExtendedArguments(new[] { "-ext", "LaunchTime:1", "launchtime:2" }));
            Assert.Single(ArgumentHelper.GetExtendedArguments(new[] { "-ext", "Other:1", "LaunchTime:2" }));
            Assert.False(ArgumentHelper.IsLaunchTimeExtendedArgument(new[] { "-ext", "Other:1" }));
            // An unparsable launch time, or null arguments, give DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, ArgumentHelper.GetLaunchTime(new[] { "-ext", "LaunchTime:later" }));
            Assert.Equal(DateTime.MinValue, ArgumentHelper.GetLaunchTime(null));
        }
    }

    public class BootTimeTests
    {
        [Fact]
        public void GetUtcBootTime_MatchesProcUptime()
        {
            // The expected boot time is the current time minus the uptime in seconds from
            // /proc/uptime, so the test needs that file.
            double dUptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            DateTime dtExpected = DateTime.UtcNow - TimeSpan.FromSeconds(dUptime);

            // The call with true and the later parameterless call must give the same instant,
            // within two seconds of the expected time.
            DateTime dtBoot = BootTime.GetUtcBootTime(true);

            Assert.InRange(dtBoot, dtExpected.AddSeconds(-2), dtExpected.AddSeconds(2));
            Assert.Equal(dtBoot, BootTime.GetUtcBootTime());
            // IsBootTimeUtcEqual accepts a time a few seconds off but not one 10 seconds off.
            // IsBootTimeUtcLess is true for a time one minute before boot and false for one a
            // minute after.
            Assert.True(BootTime.IsBootTimeUtcEqual(dtExpected.AddSeconds(3)));
            Assert.False(BootTime.IsBootTimeUtcEqual(dtBoot.AddSeconds(10)));
            Assert.True(BootTime.IsBootTimeUtcLess(dtBoot.AddMinutes(-1)));
            Assert.False(BootTime.IsBootTimeUtcLess(dtBoot.AddMinutes(1)));
        }
    }
}

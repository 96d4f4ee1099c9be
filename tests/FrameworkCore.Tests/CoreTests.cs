/*
 * xUnit tests of the FrameworkCore helpers, one class per helper, each pinning behaviour through
 * worked values. The registry test creates real keys under LocalMachine and removes them in a
 * finally block. SizeUnitTests switches the thread culture in its constructor and restores it in
 * Dispose, which xUnit calls after each test. MultiPartTimeoutTests relies on real sleeps, so its
 * ranges leave slack for timer jitter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Torritix.Obviria.FrameworkCore.Diagnostics;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class AdmxHelperTests
    {
        /// <summary>
        /// The policy key; the test expects IsADMXConfigured only when this and DCU_KEY both exist.
        /// </summary>
        private const string ADMX_KEY = @"SOFTWARE\Policies\Torritix\UpdateService\Clients\CommandUpdate";
        private const string DCU_KEY = @"SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate";

        /// <summary>
        /// Runs once, before the first test of this class touches the registry.
        /// </summary>
        static AdmxHelperTests()
        {
            // Mono keeps the machine registry in files; this moves it out of /etc/mono for the test run.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "FrameworkCore.Tests.Registry"));
        }

        [Fact]
        public void IsADMXConfigured_NeedsBothKeys()
        {
            Registry.LocalMachine.CreateSubKey(DCU_KEY).Dispose();
            try
            {
                Assert.False(AdmxHelper.IsADMXConfigured);

                Registry.LocalMachine.CreateSubKey(ADMX_KEY).Dispose();
                Assert.True(AdmxHelper.IsADMXConfigured);
            }
            finally
            {
                // Passing false keeps DeleteSubKeyTree from throwing on a missing key, so cleanup
                // works even if an assertion failed before the second key was created.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Policies\Torritix", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix", false);
            }
        }
    }

    public class SystemGlobalVariableTests
    {
        [Fact]
        public void Clear_DeletesTheFolderWithItsFiles()
        {
            // The test assumes Clear removes this exact folder under the temp path, subfolders and
            // files included.
            string strFolder = Path.Combine(Path.GetTempPath(), "F63F0B90-6FD6-49DA-BEF2-1ABB04DE1C23");
            Directory.CreateDirectory(Path.Combine(strFolder, "Sub"));
            File.WriteAllText(Path.Combine(strFolder, "Sub", "Value"), "1");

            SystemGlobalVariable.Clear();
            Assert.False(Directory.Exists(strFolder));

            // Nothing left to clear is not an error.
            SystemGlobalVariable.Clear();
        }
    }

    public class MultiPartTimeoutTests
    {
        [Fact]
        public void Next_SpendsOneBudgetAcrossCalls()
        {
            // The budget is 300 ms; the first call returns all of it.
            var objTimeout = new MultiPartTimeout(300);
            Assert.Equal(TimeSpan.FromMilliseconds(300), objTimeout.Next());

            Thread.Sleep(100);
            // After about 100 ms roughly 200 ms should remain; the range allows for sleep
            // overshoot.
            Assert.InRange(objTimeout.Next(), TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(220));

            Thread.Sleep(250);
            // About 350 ms have elapsed against a 300 ms budget, and the result clamps to zero
            // rather than going negative.
            Assert.Equal(TimeSpan.Zero, objTimeout.Next());
        }

        [Fact]
        public void Next_KeepsAnIndefiniteTimeout()
        {
            // TimeSpan.MaxValue stands for no limit, and elapsed time never reduces it.
            var objTimeout = new MultiPartTimeout(TimeSpan.MaxValue);
            objTimeout.Next();
            Thread.Sleep(20);
            Assert.Equal(TimeSpan.MaxValue, objTimeout.Next());
        }
    }

    public class ObjectExTests
    {
        [Fact]
        public void CombineHashCode_XorsNonNullValues()
        {
            // The null is skipped, leaving 3 ^ 5 = 6.
            Assert.Equal(3 ^ 5, ObjectEx.CombineHashCode(3, null, 5));
            // XOR is commutative, so argument order does not change the hash.
            Assert.Equal(ObjectEx.CombineHashCode("a", "b"), ObjectEx.CombineHashCode("b", "a"));
            // Equal values cancel out: 7 ^ 7 = 0.
            Assert.Equal(0, ObjectEx.CombineHashCode(7, 7));
        }

        [Fact]
        public void Equals_CallsTheComparerOnlyForTwoValues()
        {
            Func<string, string, bool> fnEquals = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            // Any call to this comparer throws, so the null cases below prove they are decided
            // without it.
            Func<string, string, bool> fnNeverCalled = (a, b) => throw new InvalidOperationException();

            Assert.True(ObjectEx.Equals("Ab", "aB", fnEquals));
            Assert.False(ObjectEx.Equals("Ab", "x", fnEquals));
            Assert.True(ObjectEx.Equals<string, string>(null, null, fnNeverCalled));
            Assert.False(ObjectEx.Equals("Ab", null, fnNeverCalled));
            Assert.False(ObjectEx.Equals(null, "Ab", fnNeverCalled));
        }
    }

    public class ReferenceCountableTests
    {
        [Fact]
        public void Release_DisposesOnTheLastReference()
        {
            var objDisposed = new List<object>();
            // The callback records the state given to the Release that drops the count to zero.
            var objCount = new ReferenceCountable<ReferenceCountableTests>(objDisposed.Add);

            // A new instance starts with one reference, so AddRef returns 2.
            Assert.Equal(2, objCount.AddRef());
            Assert.Equal(1, objCount.Release("first"));
            Assert.Empty(objDisposed);
            Assert.Equal(0, objCount.Release("last"));
            Assert.Equal(new object[] { "last" }, objDisposed);
        }

        [Fact]
        public void AddRefAndRelease_ThrowOnceReleased()
        {
            IReferenceCountable objCount = new ReferenceCountable<ReferenceCountableTests>(state => { });
            // This drops the single initial reference to zero; after that, both methods throw
            // ObjectDisposedException.
            objCount.Release();

            Assert.Throws<ObjectDisposedException>(() => objCount.AddRef());
            Assert.Throws<ObjectDisposedException>(() => objCount.Release());
        }
    }

    public class RelayDisposableTests
    {
        private sealed class Resource : IDisposable
        {
            public int DisposeCount { get; private set; }

            public void Dispose() => DisposeCount++;
        }

        [Fact]
        public void Dispose_DisposesOnlyWhatWasNotRelayed()
        {
            var objOwned = new Resource();
            // Without Relay, disposing the wrapper disposes the resource exactly once.
            using (new RelayDisposable<Resource>(objOwned))
            {
            }
            Assert.Equal(1, objOwned.DisposeCount);

            var objRelayed = new Resource();
            var objRelay = new RelayDisposable<Resource>(objRelayed);
            // Relay returns the same instance and hands it over, so the wrapper's Dispose leaves
            // it untouched and a second Relay throws.
            Assert.Same(objRelayed, objRelay.Relay());
            objRelay.Dispose();
            Assert.Equal(0, objRelayed.DisposeCount);
            Assert.Throws<InvalidOperationException>(() => objRelay.Relay());
        }
    }

    public class ServiceExceptionTests
    {
        [Fact]
        public void IsExceptionServiceInit_KnowsTheTypeAndTheGuidInTheMessage()
        {
            // The exception type alone is enough, whatever its message.
            Assert.True(SelfUpdateException.IsExceptionServiceInit(new SelfUpdateException("no guid")));
            // Any exception type is recognised when its message carries that of a default
            // SelfUpdateException.
            Assert.True(SelfUpdateException.IsExceptionServiceInit(new Exception(new SelfUpdateException().Message)));
            Assert.False(SelfUpdateException.IsExceptionServiceInit(new Exception(new ServiceBlockedException().Message)));
            // Only the lowercase form of the GUID is recognised.
            Assert.False(SelfUpdateException.IsExceptionServiceInit(new Exception(SelfUpdateException.SELF_UPDATE_SERVICE_BLOCKED_GUID.ToString().ToUpperInvariant())));

            Assert.True(ServiceBlockedException.IsExceptionServiceInit(new ServiceBlockedException("no guid")));
            Assert.True(ServiceBlockedException.IsExceptionServiceInit(new InvalidOperationException(new ServiceBlockedException().Message)));
            // Each type's check is separate: a SelfUpdateException does not count as a blocked
            // service.
            Assert.False(ServiceBlockedException.IsExceptionServiceInit(new SelfUpdateException()));
        }
    }

    public class SimpleProgressTests
    {
        [Fact]
        public void Report_CallsTheHandlerThenTheEvent()
        {
            var objCalls = new List<string>();
            var objProgress = new SimpleProgress<int>(value => objCalls.Add("handler " + value));
            objProgress.ProgressChanged += (sender, value) => objCalls.Add("event " + value);

            ((IProgress<int>)objProgress).Report(42);

            // The handler runs first, then the event, both with the same value.
            Assert.Equal(new[] { "handler 42", "event 42" }, objCalls);
        }
    }

    public class SizeUnitTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes the culture, so Dispose can restore it.
        /// </summary>
        private readonly CultureInfo _Culture = CultureInfo.CurrentCulture;

        public SizeUnitTests()
        {
            // The invariant culture keeps the decimal point as "." for the expected strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _Culture;
        }

        [Fact]
        public void ToString_PicksTheLargestWholeUnit()
        {
            // Below 1024 the value stays in bytes with no decimal.
            Assert.Equal("1023 B", new SizeUnit(1023).ToString());
            Assert.Equal("2.0 KB", new SizeUnit(2048).ToString());
            // 1572864 / 1048576 = 1.5; passing false drops the space before the unit.
            Assert.Equal("1.5MB", new SizeUnit(1536 * 1024).ToString(false));
            Assert.Equal("1.0 GB", new SizeUnit(1024L * 1024 * 1024).ToString());
            // 2 << 50 is 2 × 1024^5, which prints as 2.0 PB.
            Assert.Equal("2.0 PB", new SizeUnit(2L << 50).ToString());
            // The format string sets the decimals: 1536 / 1024 = 1.50.
            Assert.Equal("1.50 KB", new SizeUnit(1536).ToString("0.00", true));
            Assert.Equal("-5 B", new SizeUnit(-5).ToString());
        }

        [Fact]
        public void Parse_ReadsNumberAndUnit()
        {
            // 1.5 × 1024^3 = 1610612736.
            Assert.Equal(1610612736L, (long)SizeUnit.Parse("1.5 GB"));
            Assert.Equal(new SizeUnit(1536), SizeUnit.Parse("1.5KB"));
            // With no unit the number is bytes, and 1.7 is truncated to 1.
            Assert.Equal(new SizeUnit(1), SizeUnit.Parse("1.7"));
            Assert.Equal(new SizeUnit(3L << 40), SizeUnit.Parse("3 TB"));

            // Where the decimal separator is a comma, a dot still reads as one, and the class's
            // own output parses back.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(1610612736L, (long)SizeUnit.Parse("1.5 GB"));
            // Output written under de-DE parses back to the same value.
            Assert.Equal(new SizeUnit(1536), SizeUnit.Parse(new SizeUnit(1536).ToString()));
            // Resetting here keeps the remaining checks under the invariant culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Throws<ArgumentException>(() => SizeUnit.Parse(""));
            Assert.Throws<ArgumentOutOfRangeException>(() => SizeUnit.Parse("5 XB"));
            // Unit names are case-sensitive: "kb" is rejected like an unknown unit.
            Assert.Throws<ArgumentOutOfRangeException>(() => SizeUnit.Parse("5 kb"));
            Assert.Throws<FormatException>(() => SizeUnit.Parse("KB"));
            // 9000 × 2^50 is about 1.01e19, above long.MaxValue (about 9.22e18).
            Assert.Throws<OverflowException>(() => SizeUnit.Parse("9000 PB"));
        }

        [Fact]
        public void TypeConverter_GoesThroughParseAndToString()
        {
            // The converter found here is SizeUnitConverter, so these checks run through Parse and
            // ToString.
            TypeConverter objConverter = TypeDescriptor.GetConverter(typeof(SizeUnit));

            Assert.Equal(new SizeUnit(1536), objConverter.ConvertFromString("1.5 KB"));
            Assert.Equal("2.0 KB", objConverter.ConvertToString(new SizeUnit(2048)));
            Assert.Throws<NotSupportedException>(() => objConverter.ConvertFrom(12));
        }
    }

    public class StringExTests
    {
        [Fact]
        public void Format_ReplacesNamedArguments()
        {
            var objArgs = new Dictionary<string, object> { { "User", "bob" }, { "Count", 3 }, { "None", null } };

            // A null argument is written as the text "null".
            Assert.Equal("Hi bob, 3 new, null", StringEx.Format("Hi ${User}, ${Count} new, ${None}", objArgs));
            // A placeholder with no matching key throws rather than being left in place.
            Assert.Throws<KeyNotFoundException>(() => StringEx.Format("${Missing}", objArgs));
        }

        [Fact]
        public void SanitizeAndObfuscate_RemoveNamesFromLogText()
        {
            // The leading "Torritix.Obviria." is removed from the type name.
            Assert.Equal("FrameworkCore.TypeData", StringEx.SanitizeString("Torritix.Obviria.FrameworkCore.TypeData"));
            // Both casings of the domain-qualified name become six asterisks, while the bare "bob"
            // is left as it stands.
            Assert.Equal("user ****** and bob, ******",
                StringEx.ObfuscateUserName(@"user DOMAIN\Alice and bob, domain\alice", new[] { @"domain\ALICE", "bob" }));
            Assert.Equal(Environment.NewLine, StringEx.InsertNewlineIfStringNotNullOrEmpty("x"));
            Assert.Equal(string.Empty, StringEx.InsertNewlineIfStringNotNullOrEmpty(null));
        }

        [Fact]
        public void Replace_IgnoresCaseAndNeverRescansTheReplacement()
        {
            // The inserted "aa" is not searched again, so each of the two "a"s is replaced once.
            Assert.Equal("aaaa", StringEx.Replace("aa", "a", "aa"));
            Assert.Equal("x-Y-x", StringEx.Replace("xAbYaBx", "ab", "-"));
            // A null replacement deletes the match.
            Assert.Equal("xY", StringEx.Replace("xabY", "AB", null));
            Assert.Equal("abc", StringEx.Replace("abc", "zz", "-"));
        }
    }

    public class TypeDataTests
    {
        [Fact]
        public void KeysAndIndexes_AreSeparateStores()
        {
            var objData = new TypeData();
            int iCreated = 0;

            // The factory runs only when the key is missing; the second call returns the stored
            // "v" and skips its factory.
            Assert.Equal("v", objData.EnsuredGetSafe("key", () => { iCreated++; return "v"; }));
            Assert.Equal("v", objData.EnsuredGetSafe("key", () => { iCreated++; return "w"; }));
            Assert.Equal(1, iCreated);
            Assert.True(objData.Contains("key"));
            Assert.Throws<KeyNotFoundException>(() => objData["other"]);

            Assert.False(objData.Contains(2));
            // Index 2 is beyond the store before anything is set there, so reading it throws.
            Assert.Throws<IndexOutOfRangeException>(() => objData[2]);
            Assert.Equal("two", objData.EnsuredGetSafe((TypeDataIndex)2, () => "two"));
            // An int and a TypeDataIndex with the same value address the same slot.
            Assert.Equal("two", objData.EnsuredGetSafe(2, () => "other"));
            Assert.True(objData.Contains((TypeDataIndex)2));
            Assert.False(objData.Contains(1));
            // Setting index 2 grew the store, so index 1 now reads as null, and Contains reports
            // it as absent.
            Assert.Null(objData[1]);

            objData[(TypeDataIndex)1] = "one";
            Assert.Equal("one", objData.EnsuredGetSafe(1, () => "other"));
        }
    }

    public class VersionExTests
    {
        [Fact]
        public void Parse_AcceptsABareMajorNumber()
        {
            // A bare major number gets a minor of 0, so "7" becomes 7.0.
            Assert.Equal(new Version(7, 0), VersionEx.Parse("7"));
            Assert.Equal(new Version(10, 0, 19045), VersionEx.Parse("10.0.19045"));

            Assert.Throws<ArgumentException>(() => VersionEx.Parse(""));
            Assert.Throws<ArgumentException>(() => VersionEx.Parse("seven"));
            // A negative component throws ArgumentOutOfRangeException rather than
            // ArgumentException.
            Assert.Throws<ArgumentOutOfRangeException>(() => VersionEx.Parse("-1"));
        }
    }
}

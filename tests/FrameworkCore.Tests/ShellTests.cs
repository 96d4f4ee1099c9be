/*
 * Tests for SingleInstance, which decides by name whether the current instance is the first one
 * and passes command-line arguments through a cancellable ValidateArguments event. A fresh
 * GUID-based name for each test keeps runs apart.
 */
using System;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Shell;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void OnlyTheFirstInstanceIsFirst()
        {
            string strName = "FrameworkCore.Tests-" + Guid.NewGuid();
            using (var objFirst = new SingleInstance(strName, strName))
            {
                Assert.True(objFirst.IsFirstInstance);
                Assert.Equal(StartupResult.ContinueStartup, objFirst.Startup(new[] { "first" }));

                bool? bSecondIsFirst = null;
                // The second instance is created on another thread while the first is still
                // undisposed, so it must report that it is not first.
                var objThread = new Thread(() =>
                {
                    using (var objSecond = new SingleInstance(strName, strName))
                    {
                        bSecondIsFirst = objSecond.IsFirstInstance;
                    }
                });
                objThread.Start();
                objThread.Join();

                // bSecondIsFirst is nullable, so a thread that never set it also fails this check.
                Assert.False(bSecondIsFirst);
            }
        }

        [Fact]
        public void ValidateArguments_ARejectionOrAThrowCancelsProcessing()
        {
            string strName = "FrameworkCore.Tests-" + Guid.NewGuid();
            using (var objInstance = new SingleInstance(strName, strName))
            {
                // The handler cancels for "reject" and throws for "throw". OnValidateArguments
                // treats a thrown exception like a rejection by setting Cancel, and it leaves
                // Cancel false for "accept".
                objInstance.ValidateArguments += (sender, e) =>
                {
                    if (e.Arguments[0] == "throw") throw new InvalidOperationException();
                    e.Cancel = e.Arguments[0] == "reject";
                };

                var objRejected = new SingleInstanceEventArgs(false, new[] { "reject" });
                var objThrown = new SingleInstanceEventArgs(false, new[] { "throw" });
                var objAccepted = new SingleInstanceEventArgs(false, new[] { "accept" });
                objInstance.OnValidateArguments(objRejected);
                objInstance.OnValidateArguments(objThrown);
                objInstance.OnValidateArguments(objAccepted);

                Assert.True(objRejected.Cancel);
                Assert.True(objThrown.Cancel);
                Assert.False(objAccepted.Cancel);
            }
        }
    }
}

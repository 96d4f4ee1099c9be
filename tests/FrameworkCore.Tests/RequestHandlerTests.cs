/*
 * Tests for URI dispatch. UriHandler maps the URI host to a registered factory, and the factory
 * supplies a path handler for the scheme. The path handler then calls the Calculator method whose
 * UriPathInvoke template matches the path, passing the path segments as string arguments.
 */
using System;
using Torritix.Obviria.FrameworkCore.RequestHandler;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class UriHandlerTests
    {
        public class Calculator
        {
            /// <summary>
            /// The template names two parameters after the method name, so the path /Add/2/3 passes
            /// "2" and "3".
            /// </summary>
            [UriPathInvoke("/Add/a/b")]
            public string Add(string strA, string strB) => (int.Parse(strA) + int.Parse(strB)).ToString();

            [UriPathInvoke("/Ping")]
            public string Ping() => "pong";
        }

        private sealed class CalculatorFactory : IUriPathHandlerFactory
        {
            public string Scheme { get; private set; }

            public IUriPathHandler GetUriPathHandler(string strScheme)
            {
                // The factory records the scheme it was asked for, so the test can check that the
                // handler passes the URI scheme through.
                Scheme = strScheme;
                return new UriPathHandler<Calculator>();
            }
        }

        [Fact]
        public void Handle_CallsTheProviderMethodThatThePathNames()
        {
            var objFactory = new CalculatorFactory();
            var objHandler = new UriHandler();
            objHandler.AddBinding("calc", objFactory);

            Assert.Equal("5", objHandler.Handle(new Uri("demo://calc/Add/2/3")));
            Assert.Equal("demo", objFactory.Scheme);
            Assert.Equal("pong", objHandler.Handle(new Uri("http://calc/Ping")));
            // The escaped segment %2B3 reaches Add as "+3", which int.Parse accepts, so the sum is
            // still 5.
            Assert.Equal("5", objHandler.Handle(new Uri("demo://calc/Add/2/%2B3")));
        }

        [Fact]
        public void Handle_RejectsUnknownHostsMethodsAndPaths()
        {
            var objHandler = new UriHandler();
            objHandler.AddBinding("calc", new CalculatorFactory());

            // Binding the same host twice throws ArgumentException, and so does an unbound host.
            // An unknown method name, a name in different case, or an empty path gives
            // FormatException. Too few segments gives InvalidCastException.
            Assert.Throws<ArgumentException>(() => objHandler.AddBinding("calc", new CalculatorFactory()));
            Assert.Throws<ArgumentException>(() => objHandler.Handle(new Uri("demo://other/Add/2/3")));
            Assert.Throws<FormatException>(() => objHandler.Handle(new Uri("demo://calc/Subtract/2/3")));
            Assert.Throws<FormatException>(() => objHandler.Handle(new Uri("demo://calc/add/2/3")));
            Assert.Throws<FormatException>(() => objHandler.Handle(new Uri("demo://calc/")));
            Assert.Throws<InvalidCastException>(() => objHandler.Handle(new Uri("demo://calc/Add/2")));
        }
    }
}

/*
 * Tests for the reflection property accessors, which read and write a property through its
 * PropertyInfo. Two private nested subclasses expose the base classes' GetValue and SetValue as
 * public methods. One handles instance properties and takes the owner object; the other handles
 * static properties. Each is built from a property looked up by name on the nested Owner class.
 */
using System;
using System.Reflection;
using Torritix.Obviria.FrameworkCore.Reflection;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class PropertyAccessorTests
    {
        private class Owner
        {
            public static int StaticCount { get; set; }

            public static string StaticName => "static";

            public int Count { get; set; }

            /// <summary>
            /// Name has a private setter, which lets the tests check that an accessor refuses to
            /// write it.
            /// </summary>
            public string Name { get; private set; } = "owner";
        }

        private sealed class InstanceAccessor<T> : InstancePropertyAccessor<T>
        {
            public InstanceAccessor(string strName)
                : base(typeof(Owner).GetProperty(strName))
            {
            }

            public T Get(object objOwner) => GetValue(objOwner);

            public void Set(object objOwner, T objValue) => SetValue(objOwner, objValue);
        }

        private sealed class StaticAccessor<T> : StaticPropertyAccessor<T>
        {
            public StaticAccessor(string strName)
                : base(typeof(Owner).GetProperty(strName, BindingFlags.Public | BindingFlags.Static))
            {
            }

            public T Get() => GetValue();

            public void Set(T objValue) => SetValue(objValue);
        }

        [Fact]
        public void InstanceAccessor_ReadsAndWritesThePropertyOfItsOwner()
        {
            var objOwner = new Owner();
            var objCount = new InstanceAccessor<int>(nameof(Owner.Count));

            objCount.Set(objOwner, 7);

            Assert.Equal(7, objOwner.Count);
            Assert.Equal(7, objCount.Get(objOwner));
        }

        [Fact]
        public void InstanceAccessor_RefusesAPropertyWithoutPublicSetter()
        {
            var objOwner = new Owner();
            // The accessor is typed object over a string property. Reading still works, but Set
            // throws InvalidOperationException and leaves the value unchanged because the setter
            // is not public.
            var objName = new InstanceAccessor<object>(nameof(Owner.Name));

            Assert.Equal("owner", objName.Get(objOwner));
            Assert.Throws<InvalidOperationException>(() => objName.Set(objOwner, "other"));
            Assert.Equal("owner", objOwner.Name);
        }

        [Fact]
        public void StaticAccessor_ReadsWritesAndRefusesReadOnly()
        {
            // StaticCount is static, so its value is shared by every test that touches Owner.
            // StaticName has only a getter, so its accessor can read it, but Set throws
            // InvalidOperationException.
            var objCount = new StaticAccessor<int>(nameof(Owner.StaticCount));
            var objName = new StaticAccessor<string>(nameof(Owner.StaticName));

            objCount.Set(11);

            Assert.Equal(11, Owner.StaticCount);
            Assert.Equal(11, objCount.Get());
            Assert.Equal("static", objName.Get());
            Assert.Throws<InvalidOperationException>(() => objName.Set("other"));
        }
    }
}

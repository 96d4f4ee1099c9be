/*
 * Unit tests for the object-extension helpers: predicate expressions combined with Not, And and
 * Or, dictionary lookups that create missing values or filter by type, and list helpers that
 * shuffle, swap, split into groups and move matching items. Each test builds a small input, runs
 * one helper and checks exact results, so each assertion pins one rule of that helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class ExpressionOperatorTests
    {
        [Fact]
        public void NotAndOr_CombinePredicates()
        {
            // The two lambdas use different parameter names, x and y, so And and Or must still
            // produce one delegate that compiles and applies both tests to the same input.
            Expression<Func<int, bool>> fnPositive = x => x > 0;
            Expression<Func<int, bool>> fnEven = y => y % 2 == 0;

            Func<int, bool> fnNot = fnPositive.Not().Compile();
            Func<int, bool> fnAnd = fnPositive.And(fnEven).Compile();
            Func<int, bool> fnOr = fnPositive.Or(fnEven).Compile();

            // Worked inputs: -3 is neither positive nor even, 0 is even but not positive, 1 is
            // positive and odd, and 4 is both. Not flips only the positive test, so -3 and 0 give
            // true.
            Assert.Equal(new[] { true, true, false, false }, new[] { -3, 0, 1, 4 }.Select(fnNot));
            Assert.Equal(new[] { false, false, false, true }, new[] { -3, 0, 1, 4 }.Select(fnAnd));
            Assert.Equal(new[] { false, true, true, true }, new[] { -3, 0, 1, 4 }.Select(fnOr));
        }
    }

    public class DictionaryExtensionTests
    {
        [Fact]
        public void EnsuredGet_CreatesOnlyMissingValues()
        {
            var objDict = new Dictionary<string, int> { { "a", 1 } };
            int iCreated = 0;

            // For the existing key "a" the stored 1 comes back and the factory is not called. For
            // the missing key "b" the factory runs once, returning 1, and that value is stored.
            Assert.Equal(1, objDict.EnsuredGetSafe("a", () => ++iCreated));
            Assert.Equal(1, objDict.EnsuredGetSafe("b", () => ++iCreated));
            // The counter reaches 2 for the new key "c". The second call finds "c" already stored,
            // so the counter stays at 2 and the dictionary holds three keys.
            Assert.Equal(2, objDict.EnsuredGet("c", () => ++iCreated));
            Assert.Equal(2, objDict.EnsuredGet("c", () => ++iCreated));
            Assert.Equal(2, iCreated);
            Assert.Equal(3, objDict.Count);
        }

        [Fact]
        public void TryGetValueAndGetValue_FilterByTypeAndFallBack()
        {
            var objDict = new Dictionary<string, object> { { "text", "t" }, { "number", 5 }, { "null", null } };

            // The generic TryGetValue succeeds only when the stored object has the requested type.
            // "text" holds a string, but "number" holds the int 5, so that lookup fails and the
            // out value is the default, null.
            Assert.True(objDict.TryGetValue("text", out string strValue));
            Assert.Equal("t", strValue);
            Assert.False(objDict.TryGetValue("number", out string strWrongType));
            Assert.Null(strWrongType);
            // A stored null matches a reference type such as string but not the value type int.
            Assert.True(objDict.TryGetValue("null", out string strNull));
            Assert.False(objDict.TryGetValue("null", out int iNull));
            Assert.False(objDict.TryGetValue("missing", out string strMissing));

            // GetValue returns the stored value when the key exists and the given fallback when it
            // does not.
            Assert.Equal(5, objDict.GetValue("number", (object)0));
            Assert.Equal("default", objDict.GetValue("missing", (object)"default"));
        }

        [Fact]
        public void AsReadOnly_IsALiveView()
        {
            var objDict = new Dictionary<string, int>();
            // AsReadOnly gives a view over the same dictionary, so a key added later is visible
            // through it. Writes through the IDictionary interface throw NotSupportedException.
            var objReadOnly = objDict.AsReadOnly();

            objDict["a"] = 1;

            Assert.Equal(1, objReadOnly["a"]);
            Assert.Throws<NotSupportedException>(() => ((IDictionary<string, int>)objReadOnly).Add("b", 2));
        }
    }

    public class ListExtensionTests
    {
        [Fact]
        public void ShuffleAndSwap_KeepTheElements()
        {
            var objList = Enumerable.Range(0, 50).ToList();

            // Shuffle returns a separate sequence and leaves the source list in its original
            // order. Sorting the result gives back all 50 elements.
            var objShuffled = objList.Shuffle();

            Assert.Equal(Enumerable.Range(0, 50), objList);
            Assert.Equal(Enumerable.Range(0, 50), objShuffled.OrderBy(i => i));

            objList.Swap(0, 49);
            Assert.Equal(49, objList[0]);
            Assert.Equal(0, objList[49]);
        }

        [Fact]
        public void SimilarGroup_GivesTheRemainderToTheFirstGroups()
        {
            // Ten items in three groups gives 10 / 3 = 3 with remainder 1. SimilarGroup gives the
            // extra item to the first group, so the sizes are 4, 3, 3, and joining the groups
            // keeps the original order. A group count of 0 yields no groups.
            var objGroups = Enumerable.Range(0, 10).ToList().SimilarGroup(3).ToList();

            Assert.Equal(new[] { 4, 3, 3 }, objGroups.Select(group => group.Count));
            Assert.Equal(Enumerable.Range(0, 10), objGroups.SelectMany(group => group));
            Assert.Empty(new List<int> { 1 }.SimilarGroup(0));
        }

        [Fact]
        public void BresenhamGroup_SplitsInOrder()
        {
            // BresenhamGroup spreads the remainder among the groups instead, giving 3, 4, 3 for
            // ten items and 1, 2, 1 for four. An empty list still yields exactly one group, and a
            // count of 0 yields none.
            var objGroups = Enumerable.Range(0, 10).ToList().BresenhamGroup(3).ToList();

            Assert.Equal(new[] { 3, 4, 3 }, objGroups.Select(group => group.Count));
            Assert.Equal(Enumerable.Range(0, 10), objGroups.SelectMany(group => group));
            Assert.Equal(new[] { 1, 2, 1 }, Enumerable.Range(0, 4).ToList().BresenhamGroup(3).Select(group => group.Count));
            Assert.Single(new List<int>().BresenhamGroup(3));
            Assert.Empty(new List<int> { 1 }.BresenhamGroup(0));
        }

        [Fact]
        public void MoveAll_MovesMatchesInOrder()
        {
            var objList = new List<int> { 1, 2, 3, 4, 5, 6 };

            // MoveAll removes the matching items from the list and returns them in their original
            // relative order.
            var objMoved = objList.MoveAll(i => i % 2 == 0);

            Assert.Equal(new[] { 2, 4, 6 }, objMoved);
            Assert.Equal(new[] { 1, 3, 5 }, objList);
        }
    }
}

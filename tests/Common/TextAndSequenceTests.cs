/*
 * Tests the string and sequence extension helpers and StringUtil by examples: cutting and removing
 * around a separator, surrounding with optional trim and case change, null-tolerant defaults,
 * Contains over the elements' string forms, and the flattening MergeMany.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelriRen.Common.Extensions;
using VelriRen.Common.Utilities;
using Xunit;

namespace VelriRen.Tests.Common
{
    public class TextAndSequenceTests
    {
        [Fact]
        public void StringHelpersCutRemoveAndSurround()
        {
            Assert.Equal("user", "user@example.com".CutBefore('@'));
            Assert.Equal("example.com", "user@example.com".CutAfter('@'));
            // A count of 2 cuts at the second separator: "a.b.c" before the second dot is "a.b",
            // and "a::b::c" after the second "::" is "c".
            Assert.Equal("a.b", "a.b.c".CutBefore('.', 2));
            Assert.Equal("c", "a::b::c".CutAfter("::", 2));
            // A separator that is missing, or empty, leaves the whole string.
            Assert.Equal("no-match", "no-match".CutBefore("::"));
            Assert.Equal("whole", "whole".CutAfter(""));
            // RemoveBefore keeps the separator itself, unlike CutAfter.
            Assert.Equal("@example.com", "user@example.com".RemoveBefore('@'));
            Assert.Equal("::b", "a::b".RemoveBefore("::"));

            Assert.Equal("[value]", "value".Surround('[', ']'));
            Assert.Equal("", "".SurroundIfNotEmpty("<", ">"));
            // Emptiness is judged after trimming tabs and spaces, so blank input gives "" with
            // IfNotEmpty and "{}" without it.
            Assert.Equal("{name}", "  NaMe \t".SurroundTrimToLowerIfNotEmpty('{', '}'));
            Assert.Equal("", "   ".SurroundTrimToLowerIfNotEmpty('{', '}'));
            Assert.Equal("{}", "   ".SurroundTrimToLower('{', '}'));
            Assert.Equal("(NAME)", " name ".SurroundTrimToUpper("(", ")"));
            Assert.Equal("<a b>", "\r\na b\n".SurroundTrim('<', '>'));

            Assert.Equal("mixed case", "  Mixed CASE\n".TrimToLower());
            Assert.Equal("", "".TrimToUpperIfNotEmpty());
            // Non-ASCII letters are upper-cased too.
            Assert.Equal("ÄBC", "äbc".ToUpperFast());
            Assert.Equal("fallback", ((string)null).DefaultIfEmpty("fallback"));
            Assert.Equal("made", "".DefaultIfEmpty(() => "made"));
            Assert.True(((string)null).IsNullOrEmpty());
        }

        [Fact]
        public void StringUtilNeverThrows()
        {
            // GetString turns null into "" and other objects into their ToString.
            Assert.Equal("", StringUtil.GetString(null));
            Assert.Equal("42", StringUtil.GetString(42));
            Assert.Equal("abc", StringUtil.GetLowerString("AbC"));
            Assert.Equal("", StringUtil.GetUpperString(null));
            // A ToString that throws gives "" instead of the exception.
            Assert.Equal("", StringUtil.GetLowerString(new ThrowingToString()));
        }

        private class ThrowingToString
        {
            public override string ToString() => throw new InvalidOperationException();
        }

        private class Node
        {
            public string Name;
            public List<Node> Children = new List<Node>();
            public override string ToString() => Name;
        }

        [Fact]
        public void SequenceHelpers()
        {
            Assert.True(new[] { "Alpha", "Beta" }.Contains("beta", StringComparison.OrdinalIgnoreCase));
            Assert.False(new[] { "Alpha", "Beta" }.Contains("beta", StringComparison.Ordinal));
            // Elements are compared by their string form, so the ints 3 and 12 contain "12".
            Assert.True(new[] { 3, 12 }.Contains("12", StringComparison.Ordinal));
            Assert.True(new[] { 3, 0 }.Contains("0", StringComparison.Ordinal));
            // Null is reported as found in { 3, 0 }; a null source throws ArgumentNullException.
            Assert.True(new[] { 3, 0 }.Contains(null, StringComparison.Ordinal));
            Assert.Throws<ArgumentNullException>(() => ((IEnumerable<int>)null).Contains("1", StringComparison.Ordinal));

            var tree = new[]
            {
                new Node { Name = "a", Children = { new Node { Name = "a1" }, new Node { Name = "a2" } } },
                new Node { Name = "b" },
            };
            // Each node comes before its children, and these come before the next sibling.
            Assert.Equal(new[] { "a", "a1", "a2", "b" }, tree.MergeMany(node => node.Children).Select(node => node.Name));
            Assert.Throws<ArgumentNullException>(() => tree.MergeMany(null).ToList());
        }
    }
}

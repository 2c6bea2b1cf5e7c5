/*
 * Checks that the resolver returns the embedded RestSharp for a versioned RestSharp request and
 * null for any other name.
 */
using System;
using System.Reflection;
using Xunit;


namespace LanViewService.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ResolveRestSharpLoadsTheResourceAndOnlyForRestSharp()
        {
            Assembly restSharp = Program.ResolveRestSharp(null, new ResolveEventArgs("RestSharp, Version=106.15.0.0"));
            Assert.Equal("RestSharp", restSharp.GetName().Name);
            Assert.Null(Program.ResolveRestSharp(null, new ResolveEventArgs("Other")));
        }
    }
}

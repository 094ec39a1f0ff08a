using System;
using Rebar.Util;
using Xunit;

public class CodecTests
{
	[Fact]
	public void Base116RoundTripsEveryByteLength()
	{
		var random = new Random(7);
		for (int length = 0; length < 20; length++)
		{
			byte[] data = new byte[length];
			random.NextBytes(data);
			string text = Base116.Encode(data);
			Assert.Equal(data, Base116.Decode(text));
		}
	}
}

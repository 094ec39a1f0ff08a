using System;
using MiscUtil.Conversion;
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

	[Fact]
	public void BigEndianConversionPutsTheHighByteFirst()
	{
		var converter = new BigEndianBitConverter();
		Assert.Equal(new byte[] { 1, 2, 3, 4 }, converter.GetBytes(0x01020304));
		Assert.Equal(-2, converter.ToInt16(new byte[] { 0xff, 0xfe }, 0));
		Assert.Equal(-123456789012L, converter.ToInt64(converter.GetBytes(-123456789012L), 0));
		Assert.Equal(int.MinValue, converter.ToInt32(converter.GetBytes(int.MinValue), 0));
	}
}

using System.Collections.Generic;

namespace Rebar.Util
{
	public static class TestDevice
	{
		/// <summary>
		/// True when this device's ID is listed under "TestDevices" in the static configuration.
		/// </summary>
		public static bool IsTestDevice()
		{
			List<string> testDevices = StaticConfigurationFile.StaticConfig.GetList<string>( "TestDevices" );
			return testDevices.Contains( DeviceUID.GetAndroidID() );
		}
	}
}

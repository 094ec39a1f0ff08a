/*
 * Stores the whole save as one UTF-8 text file under the persistent data path, in
 * FakeCognito/Main/Main. It has no syncing and no identity providers: adding or removing a
 * provider does nothing, and every Synchronize call raises the failure event.
 */
using Rebar.Util;
using System.IO;

namespace Rebar.Saving
{
	public class LocalFileSaveBacking : SaveBacking
	{
		public override bool Supported
		{
			get { return true; }
		}

		public override bool SupportsSyncing
		{
			get { return false; }
		}
		
		public LocalFileSaveBacking()
		{
		}
		
		public override void RemoveIdentityProvider(IdentityProvider provider)
		{
			
		}
		
		public override void AddIdentityProvider(IdentityProvider provider)
		{
			
		}
		
		public override void WipeData()
		{
			File.Delete(FilePath);
		}
		
		public override string GetData()
		{
			return LoadStringFromFile(FilePath);
		}
		
		public override void PutData(string toWrite)
		{
			WriteStringToFile(FilePath, toWrite);
		}
		
		public override void Synchronize(bool wait)
		{
			// Every sync request fails at once, so listeners always receive SyncFailed.
			OnSyncFailed(new SyncFailedEventArgs());
		}

		public override int ProviderCount
		{
			get { return 0; }
		}

		public override bool CanSync {
			get { return false; }
		}

		public override bool HasUnsynchronizedData {
			get {
				// Reports unsynchronized data at all times, because nothing here ever syncs.
				return true;
			}
		}
		
		private string FilePath
		{
			get {
				return FakeCognitoFilePath("Main", "Main");
			}
		}
		
		private string FakeCognitoFilePath(string dataset, string record)
		{
			return Path.Combine(Path.Combine(Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito"), dataset), record);
		}
		
		private string LoadStringFromFile(string path)
		{
			string text;
			try
			{
				text = File.ReadAllText(path, System.Text.Encoding.UTF8);
			}
			catch
			{
				DebugLog("Save file " + path + " not found.");
				text = null;
			}
			return text;
		}
		
		private void WriteStringToFile(string path, string str)
		{
			try
			{
				string directoryName = Path.GetDirectoryName(path);
				// Creates the missing folder chain before the first write.
				if (!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
				File.WriteAllText(path, str, System.Text.Encoding.UTF8);
			}
			catch (System.Exception exception)
			{
				DebugLog("Saving to file " + path + " failed");
				UnityEngine.Debug.LogException(exception);
			}
		}
	}
}

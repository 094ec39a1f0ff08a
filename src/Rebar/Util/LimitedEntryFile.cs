using System;
using System.Collections.Generic;
using System.IO;

namespace Rebar.Util
{
	/// <summary>
	/// A file that keeps only the last maxEntries entries written to it. Each entry is stored as its
	/// length (4 bytes) followed by its bytes; the entries already in the file are kept when it is opened.
	/// </summary>
	public class LimitedEntryFile
	{
		FileStream stream;
		int maxEntries;
		List<byte[]> entries = new List<byte[]>();

		public LimitedEntryFile(string filePath, int maxEntries)
		{
			this.maxEntries = maxEntries;
			stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			BinaryReader reader = new BinaryReader(stream);
			while (stream.Length - stream.Position >= 4)
			{
				int length = reader.ReadInt32();
				if (length < 0 || length > stream.Length - stream.Position)
					break;
				entries.Add(reader.ReadBytes(length));
			}
			Trim();
		}

		// Whether the file is still open for writing.
		public bool CanWrite()
		{
			return stream != null && stream.CanWrite;
		}

		// Add an entry, dropping the oldest one past the cap, and write the file out.
		public void WriteBytes(byte[] data, int offset, int count)
		{
			byte[] entry = new byte[count];
			Array.Copy(data, offset, entry, 0, count);
			entries.Add(entry);
			Trim();

			stream.SetLength(0);
			BinaryWriter writer = new BinaryWriter(stream);
			foreach (byte[] e in entries)
			{
				writer.Write(e.Length);
				writer.Write(e);
			}
			writer.Flush();
		}

		// The entry at index, 0 being the oldest kept, or null if there is none.
		public byte[] ReadEntry(int index)
		{
			return index >= 0 && index < entries.Count ? entries[index] : null;
		}

		public void FlushAndClose()
		{
			if (stream == null)
				return;
			stream.Flush();
			stream.Close();
			stream = null;
		}

		void Trim()
		{
			if (entries.Count > maxEntries)
				entries.RemoveRange(0, entries.Count - maxEntries);
		}
	}
}

using System.Collections.Generic;
using System;
using System.IO;

namespace Rebar.Util{
/// <summary>
/// This class supplements the Debug class by providing in memory logging facilities that are accessible by category.
/// </summary>
public class ConcreteDebug 
{
    /// <summary>
    /// Cap handed to every LimitedEntryFile, and the most entries read back for a report.
    /// </summary>
    const int maxEntries = 5;

	private static Dictionary<string,ConcreteDebug> debugObjects = new Dictionary<string,ConcreteDebug>(); // all debug objects
	private static Dictionary<string,List<ConcreteDebug> > categoryLists = new Dictionary<string, List<ConcreteDebug>>(); // debug objects by category
	
	// A lock object to use if there is concurrent access to a debug object.
	object lockObject = new object();
	
	// The current file we are writing
	LimitedEntryFile file;
	string filePath;
	string category;
	
	// Construct the concrete debug object, which serves as a file
	ConcreteDebug(string filePath, string category)
	{
		this.filePath = filePath;
		this.category = category;
		this.file = new LimitedEntryFile(filePath,maxEntries);
	} 

	// Find or create a concrete debug object, and store it in the dictionary.
	// The same path, if specified multiple times, will get back the same object,
	// so this is a good way to create a single shared object for a file.
	public static ConcreteDebug FindOrCreateDebug(string filePath, string category)
	{
		// Lookup is keyed by path only. A repeat call returns the first object and ignores its
		// category, so each object joins exactly one category list, once.
		ConcreteDebug result = debugObjects.Get(filePath);
		if (result == null) {
			result = new ConcreteDebug(filePath,category);
			debugObjects.Add(filePath,result);
			
			List<ConcreteDebug> categoryList = categoryLists.Get(category);
			if (categoryList == null)
			{
				categoryList = new List<ConcreteDebug>();
				categoryLists.Add(category,categoryList);
			}
            categoryList.Add(result);
		}
		return result;
	}
	
	// Add a message to the logging stream.
	public void AddMessage(string message) 
	{
        // The local-time stamp is built outside the lock; only the byte conversion and write are
        // serialized per object.
        message = String.Format("{0:G} - {1}", DateTime.Now, message);
		lock (lockObject) {
			byte[] data = ObjectUtil.GetBytes(message);		
			// If the current file can no longer be written, a new one on the same path with the
			// same cap takes over, so logging continues.
			if (!file.CanWrite())
			{
                file = new LimitedEntryFile(filePath, maxEntries);
			}

            file.WriteBytes (data, 0, data.Length);
		}
	}
    
    // Discard this object, optionally deleting the underlying file, freeing any resources associated with the concrete debug object.
    public void Discard(bool deleteFile)
    {
		lock (lockObject) {
			// Registry errors are swallowed so the file is still flushed, closed and optionally
			// deleted.
			try {
				debugObjects.Remove(filePath);
				List<ConcreteDebug> categoryList = categoryLists.Get(category);
				if (categoryList != null) categoryList.Remove(this);
			} catch (Exception) {
				// ignore errors
			}
	
			file.FlushAndClose();
			if (deleteFile) File.Delete(filePath);
		}
    }
    
    // Get all the debug objects for a category.
    public static List<ConcreteDebug> GetDebugForCategory(string category)
    {
        return categoryLists.Get(category);
    }
    
	// Collect the stored entries of this debug object into one text, one entry per line.
	public string GetEntriesToReportToServer()
	{
		string result = "Debug objects for " + filePath + "\n";
		byte[] data = null;
        for (int i = 0; i < ConcreteDebug.maxEntries; ++i)
		{
            data = file.ReadEntry(i);
			// Stops at the first missing entry, so at most maxEntries lines follow the header.
			if (data == null)
			    break;
			result = result + ObjectUtil.GetString(data) + "\n";
		}

		return result;
	}
}

}

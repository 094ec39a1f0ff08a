/*
 * Gives collectibles slot numbers grouped by chunk, for use as bit positions in collected. A
 * chunk's slots start after the summed counts of all lower-numbered chunks, so numbers stay stable
 * when lower chunks have already been counted.
 */
using UnityEngine;
using System.Collections.Generic;

public class OneTimeCollectibleController {
    public List<ulong> collected;
    //chunkCounts respresents how many are in each chunk.
    protected List<int> chunkCounts = new List<int>();
    protected int previousCounts;
    protected int currentCount;
    protected int currentChunk;

    /// <summary>
    /// Only the counters are cleared; locationData is not read and the collected list is left as it
    /// is.
    /// </summary>
    public virtual void Reset(LocationData locationData){
        previousCounts = 0;
        currentCount = 0;
        currentChunk = 0;
        chunkCounts.Clear();
    }

    public virtual void StartChunk(int chunkIndex){
        if(chunkIndex >= chunkCounts.Count){
            int difference = chunkCounts.Count;
            // Pads with zeros up to chunkIndex: with 2 chunks recorded and chunkIndex 4, three
            // entries are added.
            int numberOfChunksToAdd = (chunkIndex+1) - difference;
            chunkCounts.AddRange(new int[numberOfChunksToAdd]);
        }
        // The count for the chunk being left is saved before switching; before any switch, that is
        // chunk 0.
        chunkCounts[currentChunk] = currentCount;

        currentCount = 0;
        currentChunk = chunkIndex;
        previousCounts = 0;
        // With counts [3, 5] for chunks 0 and 1, chunk 2's slots start at 8.
        for(int i = 0; i < chunkIndex; ++i){
            previousCounts += chunkCounts[i];
        }
    }

    public virtual int NewCollectible(){
        // Post-increment, so the first call in a chunk returns previousCounts itself.
        return previousCounts + (currentCount++);
    }
}

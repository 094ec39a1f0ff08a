/*
 * Generates ChunkData objects in order on a background thread and hands them out by index, keeping
 * PoolCacheBuffer chunks beyond the highest index requested. The list and the filling flag are
 * read under the lock on monitor. Waiting callers are woken whenever a chunk is added and when
 * filling stops. Each chunk is generated from the shared evaluator against the list so far, so
 * chunks depend on their order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rebar.Util;
using UnityEngine;

public class ChunkDataPool {
	private List<ChunkData> data = new List<ChunkData>();
	private object monitor = new object();
	private NodeEvaluator evaluator;
	private ObleViaLevel Level;
	private bool fillingPool;
	private int requestedIndex;
	public int PoolCacheBuffer = 5;
	private bool terminated;

	public ChunkDataPool(ObleViaLevel level) {
		this.Level = level;
		evaluator = new NodeEvaluator(level.LevelPrefab);
		// A deterministic level seeds the evaluator with its random seed, otherwise null is
		// passed.
		evaluator.ResetNodes(level.Deterministic ? new System.Random(level.RandomSeed) : null);
		evaluator.Evaluate(level.LevelPrefab.Level);
	}
	
	/// <summary>
	/// Setting terminated makes the fill loop stop after its current chunk, and this call waits
	/// until it has.
	/// </summary>
	public void Terminate() {
		terminated = true;
		Monitor.Enter(monitor);
		while(fillingPool) {
			Monitor.Wait(monitor);
		}
		Monitor.Exit(monitor);
	}
	
	/// <summary>
	/// Raises requestedIndex, starts filling if needed, and clears terminated. With critical set it
	/// blocks until the chunk exists, otherwise it returns null when the chunk is not ready.
	/// </summary>
	public ChunkData GetChunkDataAtIndex(int index, bool critical) {
		terminated = false;
		Monitor.Enter(monitor);
		try {
			if(requestedIndex < index) {
				requestedIndex = index;
			}
			if(!fillingPool && ShouldBeFillingPool) {
				FillPoolInBackground();
			}
			while(critical && data.Count <= index) {
				Monitor.Wait(monitor);
			}
			if(data.Count > index) {
				return data[index];
			}
			return null;
		} finally {
			Monitor.Exit(monitor);
		}
	}
	
	private bool ShouldBeFillingPool {
		// With requestedIndex 10 and a buffer of 5, filling continues until 15 chunks exist.
		get { return !terminated && data.Count < requestedIndex + PoolCacheBuffer; }
	}
	
	private void FillPoolInBackground() {
		ThreadingUtil.Instance.RunOnBackgroundThread(FillPool);
	}
	
	private void FillPool() {
		Monitor.Enter(monitor);
		// A second fill started while one is running returns at once.
		if(fillingPool) {
			Monitor.Exit(monitor);
			return;
		}

		fillingPool = true;
		
		int tooManyExceptionsInARow = 0;
		while(ShouldBeFillingPool) {
			Monitor.Exit(monitor); // Release while we are not accessing any of the shared resources
			ChunkData next = new ChunkData();
			try{
				evaluator.Evaluate(this.Level.LevelPrefab.Level);
				next.GenerateWith(this.Level.LevelPrefab, data);
				// A prefab chunk with no prefab is dropped and generation is tried again.
				if(next.isPrefab && next.Prefab == null) {
					//resample
					Monitor.Enter(monitor);
					continue;
				}
				evaluator.UpdateNodes();
			}catch(System.Exception e) {
				Debug.LogException(e);
				tooManyExceptionsInARow++;
				Monitor.Enter(monitor);
				// After more than three failures in a row, a null is added so blocked critical
				// callers wake up and receive null. Every further failure adds another null until
				// a success resets the count.
				if(tooManyExceptionsInARow > 3) {
					Debug.LogError("Too many exceptions during terrain generation. Bailing out. This will cause things to break, but at least the game might not freeze.");
					data.Add(null);
					Monitor.PulseAll(monitor);
				}
				continue;
			}
			tooManyExceptionsInARow = 0;
			Monitor.Enter(monitor);
			data.Add(next);
			Monitor.PulseAll(monitor);
		}
		fillingPool = false;
		Monitor.PulseAll(monitor);
		Monitor.Exit(monitor);
	}

}
